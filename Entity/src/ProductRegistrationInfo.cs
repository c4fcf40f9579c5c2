using System;

namespace Entity
{
    //Classe de controle de produto
    public class ProductRegistrationInfo
    {
        //Atributo que contém a data de registro
        public string RegistrationDate { get; set; }

        //Alerta do módulo
        public Alert Alert { get; set; }

        //Atributo que sinaliza se a data em cache está próxima de expiração
        public Boolean Cached { get; set; }

        //Atributo que sinaliza se o Evritra Registration App está instalado
        public Boolean isMetroAppInstalled { get; set; }

        //Códigos de retorno possíveis
        [Flags]
        public enum ProductRegistrationEnum : uint
        {
            //Sucesso
            SUCCESS = 0,

            //Sem conexão com a internet
            NO_INTERNET_CONNECTION = 1,

            //Máquina não da Evritra
            NOT_A_EVRITRA_SYSTEM = 2,

            //Erro de timeout
            REQUEST_TIMEOUT = 4,

            //Erro de serviço de servidor indisponível
            SERVICE_UNAVAILABLE = 8,

            /// <summary>
            /// Bit 0x40000000 is kept apart from the low failure bits (1, 2, 4, 8), so it can be
            /// combined with them.
            /// </summary>
            DISABLED_BY_ADMINISTRATOR = 0x40000000,

            //Retorno inválido
            INVALID = 0x80000000
        }

        //Código de retorno
        public ProductRegistrationEnum ReturnCode { get; set; }

        /// <summary>
        /// Starts as INVALID so an unfilled result is not taken as SUCCESS.
        /// </summary>
        public ProductRegistrationInfo()
        {
            ReturnCode = ProductRegistrationEnum.INVALID;
        }
    }
}
