using System;

namespace Entity
{
    //Classe de controle de HWScan
    public class HWScanInfo
    {
        //Atributo que contém a última vez em que o último loviser_e foi executado
        public string LastScanDate { get; set; }

        //Atributo que contém o valor do resultado da execução do último loviser_e
        public HWScanResultCode ScanResult { get; set; }

        //Atributo que contém o resultado de execução da coleta das informações
        public HWScanReturnCode ReturnCode { get; set; }

        //Códigos de retorno possíveis
        [Flags]
        public enum HWScanReturnCode : uint
        {
            //Sucesso
            SUCCESS = 0x00000000,

            //Falha ao tentar ler a data do último scan
            NEVER_EXECUTED = 0x00000001,

            //Módulo desabilitado
            DISABLED_BY_ADMINISTRATOR = 0x40000000,

            //Retorno inválido
            INVALID = 0x80000000
        }

        /// <summary>
        /// Starts as INVALID (0x80000000). NEVER_EXECUTED (bit 0x1) is a separate bit, so a
        /// finished collection can still report that no scan has run.
        /// </summary>
        public HWScanInfo()
        {
            ReturnCode = HWScanReturnCode.INVALID;
        }

    }
}
