/*
 * Builds the InitialValuesInfo snapshot from several sources: other monitor businesses (SMBIOS,
 * machine, debug, settings and processor), and the IInitialValuesData object fetched in the
 * constructor. GetInfo is the override that fills the entity, and GetMyLock gives the
 * MonitorBusiness base one lock object shared by all instances. Serial number and product prefer
 * values from the debug info and otherwise fall back to SMBIOS or WMI data. Exceptions in GetInfo
 * are caught and passed to ErrorHandler.Handle, so a partly filled entity can be returned.
 */
using System.IO;
using System.Management;
using Data;
using Entity;
using System;
using DataInterface;
using Entity.Attribute;
using Aspect;

namespace Business
{
    [LogAspect]
    [CanExecute]
    public class InitialValuesMonitorBusiness : MonitorBusiness<InitialValuesInfo>
	{
        #region Fields

        private IInitialValuesData initialValuesData;

        /// <summary>
        /// Static, so every instance hands the same object to the base class from GetMyLock.
        /// </summary>
        private static object initialValuesLock = new object();

        #endregion

        #region Constructor
        public InitialValuesMonitorBusiness(IDataFactory dataFactory)
            : base(dataFactory)
        {
            this.initialValuesData = dataFactory.GetInitialValuesData();
        }
        #endregion

        #region Methods

        protected override object GetMyLock()
        {
            return initialValuesLock;
        }

        protected override InitialValuesInfo GetInfo()
        {
            var initialValues = new InitialValuesInfo();
                       
            // Everything in this block shares one try. An exception at any step leaves that field
            // and every later field at its default, but the processor list below is still
            // attempted in its own try.
            try
            {
                var fpSMBiosMonitorBusiness = new FPSMBiosMonitorBusiness(this.DataFactory);
                var fpSMBiosInfo = fpSMBiosMonitorBusiness.GetInformation();

                var machineInfo = new MachineMonitorBusiness(this.DataFactory).GetInformation();

                var debugInfo = new DebugMonitorBusiness(DataFactory).GetInformation();

                var smbiosBIOSVersion = GetBIOSVersion();

                // Any architecture value other than OS_32_Bits maps to "x64".
                if (machineInfo.OSArchitecture == CPUArchitectureEnum.OS_32_Bits)
                {
                    initialValues.Platform = "x86";
                }
                else
                {
                    initialValues.Platform = "x64";
                }

                // EULACheck becomes true only when the path is non-empty and a file exists there;
                // a failed or empty lookup leaves it at its default.
                var eulaPath = ErrorHandler.getInstance().TryExecute( () => initialValuesData.GetEULAPath());

                if (!string.IsNullOrEmpty(eulaPath))
                {
                    if (File.Exists(eulaPath))
                    {
                        initialValues.EULACheck = true;
                    }
                }


                initialValues.SMBIOSBIOSVersion = smbiosBIOSVersion;
                // The debug serial wins when non-empty; if both sources give null, the field is
                // set to an empty string.
                initialValues.SerialNumber = GetSerialNumber(debugInfo, fpSMBiosInfo) ?? string.Empty;
                initialValues.OS = machineInfo.OSDescription;
                initialValues.SystemDirectory = machineInfo.SystemDirectory;
                initialValues.CurrentUICulture = this.initialValuesData.GetCurrentUICulture();
                initialValues.InstalledUICulture = this.initialValuesData.GetInstalledUICulture();
                initialValues.ProgramDataPath = Util.ProgramDataEvritraPath;
                initialValues.Settings = new SettingsMonitorBusiness(this.DataFactory).GetInformation();
                initialValues.IsWindows10 = Util.IsWindows10();
                // Product is not null-coalesced, so it stays null when the debug product is empty
                // and the WMI lookup returns null.
                initialValues.Product = GetProduct(debugInfo, fpSMBiosInfo);
                initialValues.ChassisTypes = fpSMBiosInfo.ChassisType ?? string.Empty;
                initialValues.MachineType = fpSMBiosInfo.MachineType ?? string.Empty;
                initialValues.MachineTypeExtension = fpSMBiosInfo.MachineTypeExtension ?? string.Empty;
                initialValues.Manufacturer = fpSMBiosInfo.Manufacturer ?? string.Empty;
                               
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }

            try
            {
                initialValues.LstCPUS = new ProcessorBusiness().GetInformation();
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }

            return initialValues;
        }

        private string GetBIOSVersion()
        {
            return ErrorHandler.getInstance().TryExecute(() => this.initialValuesData.GetBIOSVersion());
        }

        
        /// <summary>
        /// Builds fresh debug and SMBIOS info on each call, then applies the same preference rule
        /// GetInfo uses.
        /// </summary>
        internal string GetSerialNumber()
        {
            return GetSerialNumber(new DebugMonitorBusiness(this.DataFactory).GetInformation(), new FPSMBiosMonitorBusiness(this.DataFactory).GetInformation());
        }

        private string GetSerialNumber(DebugInfo debug, FPSMBiosInfo fpSMBios)
        {
            // For example, an empty debug serial with SN "ABC" gives "ABC", while a debug serial
            // of "X1" gives "X1" whatever SN holds.
            return string.IsNullOrEmpty(debug.SerialNumber) ? fpSMBios.SN : debug.SerialNumber;
        }


        internal string GetProduct()
        {
            return GetProduct(new DebugMonitorBusiness(this.DataFactory).GetInformation(), new FPSMBiosMonitorBusiness(this.DataFactory).GetInformation());
        }

        private string GetProduct(DebugInfo debug, FPSMBiosInfo fpSMBios)
        {
            // A non-empty debug product wins; otherwise the product comes from initialValuesData
            // through ErrorHandler.TryExecute.
            return string.IsNullOrEmpty(debug.Product) ? GetProductFromWMI() : debug.Product;
        }

        private string GetProductFromWMI()
        {
            return ErrorHandler.getInstance().TryExecute(() => this.initialValuesData.GetProductInfo());
        }
        #endregion
    }
}
