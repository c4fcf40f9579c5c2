using System;

namespace Entity
{
    //Classe de alertas
    public class Alert
    {
        //Identificador do alerta
        private string id;

        //Tipo de alerta
        private string type;

        //Título do alerta
        private string title;

        //Descrição do alerta
        private string description;

        //Item vinculado ao alerta
        private string menu;

        //Categoria do alerta
        private string category;

        //Módulo do alerta
        private string module;

        //Propriedade que indica se o alerta foi ignorado
        private bool ignored;

        //Página a ser aberta quando clicar em ajuda do alerta
        private string targetPipe;

        //Data da lembrança do alerta
        private string remindDate;

        //Tipo da lembrança do alerta
        private int remindType;

        //Propriedade que indica se o alerta está visível
        private bool visible;

        //Imagem do alerta
        private string img;

        //Indica se é um alerta novo
        private bool isNewAlert;

        /// <summary>
        /// Only the constructor sets this, to true; nothing else in this class reads or changes it.
        /// </summary>
        private bool reloaded;

        /// <summary>
        /// A new alert starts with RemindMeType at -1 and Reloaded true; every other field keeps
        /// its default (null strings, false flags).
        /// </summary>
        public Alert()
        {
            // -1 is the value a fresh alert carries before any remind type is chosen.
            this.RemindMeType = -1;
            this.Reloaded = true;
        }

        public bool Reloaded
        {
            get { return reloaded; }
            set { reloaded = value; }
        }

        //Atributo que contém o identificador do alerta
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        //Atributo que contém o tipo do alerta
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        //Atributo que contém o título do alerta
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        //Atributo que contém a descrição do alerta
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        //Atributo que contém o item de menu do alerta
        public string Menu
        {
            get { return menu; }
            set { menu = value; }
        }

        //Atributo que contém a categoria do alerta
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        //Atributo que contém o módulo do alerta
        public string Module
        {
            get { return module; }
            set { module = value; }
        }

        //Atributo que indica se o alerta foi ignorado ou não
        public bool Ignored
        {
            get { return ignored; }
            set { ignored = value; }
        }

        //Atributo que contém a página de ajuda do alerta
        public string TargetPipe
        {
            get { return targetPipe; }
            set { targetPipe = value; }
        }

        //Atributo que contém a data da lembrança do alerta
        public string RemindMeDate
        {
            get { return remindDate; }
            set { remindDate = value; }
        }

        //Atributo que contém o tipo da lembrança do alerta
        public int RemindMeType
        {
            get { return remindType; }
            set { remindType = value; }
        }

        //Atributo que indica se o alerta está visível ou oculto
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        //Atributo que contém o nome da imagem
        [Obsolete("Frontend class expects another type of property. Remove this.")]
        public string Img
        {
            get { return img; }
            set { img = value; }
        }

        /// <summary>
        /// Holds the image reference as a token, alongside the obsolete Img property.
        /// </summary>
        public string ImgToken { get; set; }

        //Atributo que indica se é um alerta novo
        public bool IsNewAlert
        {
            get { return isNewAlert; }
            set { isNewAlert = value; }
        }
    }
}
