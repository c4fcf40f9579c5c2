using System;
using Entity;

namespace Entity
{
    //Classe de controle de bateria
    public class BatteryInfo
    {
        //Atributo que contém indica se o programa de bateria está instalado
        public bool BatterySoftwareInstalled { get; set; }

        //Atributo que contém o ID da bateria
        public string ID { get; set; }

        //Atributo que contém o código de barras da bateria
        public string BarCodingNumber { get; set; }

        //Atributo que contém o status de bateria
        public BatteryStatusEnum Condition { get; set; }

        //Atributo que contém a descrição de garantia das expiradas
        public string Warranty { get; set; }

        //Atributo que contém indica se a bateria possui garantia validade
        public bool ValidWarranty { get; set; }

        //Atributo que indica se a bateria é original
        public bool OriginalBattery { get; set; }

        //SoftwarePath
        public string SoftwarePath { get; set; }

        //Atributo que contém a propriedade que indica se a bateria é Evritra ou não
        public bool IsEvritraBattery { get; set; }

        //Descrição de informação de garantia de bateria
        public string BatteryWarrantyMessage { get; set; }

        //Atributo que contém a propriedade que indica se a bateria é removível ou não
        public bool IsRemovable { get; set; }

        //Atributo que contém o número de baterias
        public uint BatterySlotNumber { get; set; }

        //Atributo que contém o status do carregamento da bateria
        public BatteryChargeStatusEnum ChargeStatus { get; set; }

        //Atributo que contém a porcentagem restante da bateria
        public uint RemainingPercent { get; set; }

        //Atributo que contém o tempo restante da bateria em minutos
        public uint RemainingTime { get; set; }

        //Atributo que contém a capacidade restante da bateria
        public uint RemainingCapacity { get; set; }

        //Atributo que contém a capacidade total da bateria
        public uint FullChargeCapacity { get; set; }

        //Atributo que contém a voltagem da bateria em milivolts
        public uint Voltage { get; set; }

        //Atributo que contém a corrente da bateria em miliamperes
        public long Current { get; set; }

        //Atributo que contém a temperatura da bateria em célsius
        public uint Temperature { get; set; }

        //Atributo que contém a contagem de quantas vezes a bateria foi carregada e descarregada
        public uint CycleCount { get; set; }

        //Atributo que contém o nome do fabricante da bateria
        public string ManufactureName { get; set; }

        //Atributo que contém a data (dd/mm/yyyy) de fabricação da bateria
        public string ManufactureDate { get; set; }

        //Atributo que contém a data (dd/mm/yyyy) de primeiro uso da bateria
        public string FirstUsedDate { get; set; }

        //Atributo que contém o número de série da bateria
        public uint SerialNumber { get; set; }

        //Atributo que contém a potencia da bateria em miliWatts
        public long Wattage { get; set; }

        //Atributo que contém uma objeção da condicão do PWM
        public PWMConditionEnum PWMCondition { get; set; }

        //Código de retorno
        public BatteryReturnCodesEnum ReturnCode { get; set; }

        //Alerta de problema de bateria
        public Alert Alert { get; set; }

        //Códigos de retorno possíveis 
        [Flags]
        public enum BatteryReturnCodesEnum : uint
        {
            //Sucesso
            SUCCESS = 0,

            //Sem bateria Instalada
            NO_BATTERY_INSTALLED = 1,

            //PWMgr não instalado
            PWR_MNGR_NOT_INSTALLED = 2,

            //Bateria genérica detectada
            GENERIC_BATTERY_INSTALLED = 4,

            //Módulo desabilitado
            DISABLED_BY_ADMINISTRATOR = 1073741824,

            //Retorno inválido
            INVALID = 2147483648
        }

        /// <summary>
        /// Defaults describe a single unknown battery: empty strings rather than null, zero
        /// readings, one slot, and ReturnCode INVALID until a read succeeds. IsEvritraBattery and
        /// IsRemovable start true, so callers must overwrite them rather than assume a detected
        /// value.
        /// </summary>
        public BatteryInfo()
        {
            BatterySoftwareInstalled = false;
            ID = "";
            BarCodingNumber = "";
            Condition = BatteryStatusEnum.None;
            Warranty = "";
            ValidWarranty = false;
            OriginalBattery = false;
            IsEvritraBattery = true;
            IsRemovable = true;
            BatteryWarrantyMessage = "";
            // Defaults to one battery slot, not zero.
            BatterySlotNumber = 1;
            // StatusError stays until a real charge state is read.
            ChargeStatus = BatteryChargeStatusEnum.StatusError;
            RemainingPercent = 0;
            RemainingCapacity = 0;
            FullChargeCapacity = 0;
            Voltage = 0;
            Current = 0;
            Temperature = 0;
            CycleCount = 0;
            ManufactureName = "";
            ManufactureDate = "";
            FirstUsedDate = "";
            SerialNumber = 0;
            // The failure bits are 1, 2 and 4 and can be combined; INVALID (0x80000000) marks a
            // result that was never filled in.
            ReturnCode = BatteryReturnCodesEnum.INVALID;
        }
    }
}
