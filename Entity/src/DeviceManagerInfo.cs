using System;

namespace Entity
{
    //Classe de controle de device manager
    public class DeviceManagerInfo
    {
        //Atributo que contém o alerta de device manger
        public Alert Alert { get; set; }

        //Propriedade que contém o cÓdigo do dispisitivo
        public string DeviceId { get; set; }

        //Propriedade que contém o nome do dispisitivo
        public string Name { get; set; }

        //Propriedade que contém a descrição do dispisitivo
        public string Description { get; set; }

        //Propriedade que contém o status do dispisitivo
        public string Status { get; set; }
              
        //Atributo que contém o resultado de execução da coleta das informações
        public DeviceManagerReturnCode ReturnCode { get; set; }

        //Códigos de retorno possíveis
        [Flags]
        public enum DeviceManagerReturnCode : uint
        {
            //Sucesso
            SUCCESS = 0x00000000,

            //Falha ao tentar ler o id do dispositivo
            UNABLE_TO_READ_DEVICE_ID = 0x00000001,

            //Falha ao tentar ler o nome do dispositivo
            UNABLE_TO_READ_DEVICE_NAME = 0x00000002,

            //Falha ao tentar ler o status do dispositivo
            UNABLE_TO_READ_DEVICE_STATUS = 0x00000004,

            //Módulo desabilitado
            DISABLED_BY_ADMINISTRATOR = 0x40000000,

            //Retorno inválido
            INVALID = 0x80000000
        }

        /// <summary>
        /// Starts as INVALID. The read-failure bits 0x1, 0x2 and 0x4 can be combined; for example,
        /// failing to read both the name and the status gives 0x6.
        /// </summary>
        public DeviceManagerInfo()
        {
            ReturnCode = DeviceManagerReturnCode.INVALID;
        }

    }
}
