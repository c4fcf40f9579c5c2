using System;

namespace Entity
{
    //Classe de rnr
    public class BackupInfo
    {

        //Instala Rnr
        public string rnrInstalled { get; set; }

        //Abre o Rnr
        public string rnrApp { get; set; }

        //Data ultimo backup
        public string rnrLastBackup { get; set; }

        //ultimo backup canceled
        public string rnrCanceled { get; set; }

        //Status do Rnr
        public string rnrStatus { get; set; }

        //Próximo Backup
        public string rnrNextBackup { get; set; }

        //Backup location
        public string rnrBackupLocation { get; set; }

        //OneKey Path
        public string oneKeyPath { get; set; }

        //Status do Backup do windows
        public string winStatus { get; set; }

        //Data ultimo backup do windows
        public string winLastBackup { get; set; }

        //Próximo Backup do windows
        public string winNextBackup { get; set; }

        //Atributo iinicado se File History está disponível
        public bool isFileHistory { get; set; }

        //Alerta contra Ransonware
        public Alert Alert { get; set; }

        //Código de retorno
        public BackupReturnCodesEnum ReturnCode { get; set; }

        //Códigos de retorno possíveis 
        [Flags]
        public enum BackupReturnCodesEnum : uint
        {
            //Sucesso
            SUCCESS = 0,

            //Módulo desabilitado
            DISABLED_BY_ADMINISTRATOR = 1073741824,

            //Retorno inválido
            INVALID = 2147483648
        }

        /// <summary>
        /// Starts as INVALID so a result that is never filled in cannot be read as SUCCESS (0). The
        /// flag values are the top two bits of a uint: 1073741824 is 0x40000000 and 2147483648 is
        /// 0x80000000.
        /// </summary>
        public BackupInfo()
        {
            ReturnCode = BackupReturnCodesEnum.INVALID;
        }
    }


}
