/*
 * Parses a text dump of SMBIOS data from the data layer into an FPSMBiosInfo. Each line is either
 * "key:::value" or a bare "MemoryDevice" marker. The marker starts a new memory device, and the
 * memory keys on the lines after it fill that device. The public and internal predicates each call
 * GetInformation and classify the machine by MachineType, MachineTypeExtension, ChassisType or
 * Manufacturer, logging what they find.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DataInterface;
using Entity;
using Entity.Attribute;
using Aspect;
using System.Management;

namespace Business
{
    [CanExecute]
    [LogAspect]
    public class FPSMBiosMonitorBusiness : MonitorBusiness<FPSMBiosInfo>
    {
        /// <summary>
        /// Class-wide lock object that GetMyLock hands to the base class.
        /// </summary>
        static object fpSMBiosLock = new Object();
        /// <summary>
        /// Compared with the upper-cased Manufacturer in IsEvritraMachine.
        /// </summary>
        public const string MANUFACTURER_EVRITRA = "EVRITRA";

        private IFPSMBiosData fpSMBiosData;

        public FPSMBiosMonitorBusiness(IDataFactory dataFactory) : base(dataFactory)
        {
            fpSMBiosData = dataFactory.GetFPSMBiosData();
        }

        protected override object GetMyLock()
        {
            return fpSMBiosLock;
        }

        protected override FPSMBiosInfo GetInfo()
        {
            FPSMBiosInfo fpSMBiosInfo = new FPSMBiosInfo();
            // The list is created up front, so it is empty rather than null when the dump is empty
            // or holds no devices.
            fpSMBiosInfo.MemoryDevices = new List<FPSMBiosMemoryDevice>();

            string fpSMBiosString = ErrorHandler.getInstance().TryExecute(() => fpSMBiosData.GetFPSMBiosInfo());
            // A null or empty dump skips parsing and returns only the empty device list.
            if (!string.IsNullOrEmpty(fpSMBiosString))
            {
                // The device most recently opened by a "MemoryDevice" line; every memory key below
                // writes to this one.
                FPSMBiosMemoryDevice fpSMBiosMemoryDevice = null;

                string[] colonSplitter = new string[] { ":::" };

                // The dump is split on the platform newline and blank lines are dropped.
                foreach (string line in fpSMBiosString.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // The split count of 2 means only the first ":::" separates: "SN:::A:::B"
                    // gives key "SN" and value "A:::B". Because empty entries are removed, "SN:::"
                    // yields one field and is not treated as a key/value pair.
                    string[] fields = line.Split(colonSplitter, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length > 1)
                    {
                        // Unknown keys fall through the switch and are ignored.
                        switch (fields[0])
                        {
                            case "ChassisTypes":
                                fpSMBiosInfo.ChassisType = fields[1];
                                break;
                            case "MachineType":
                                fpSMBiosInfo.MachineType = fields[1];
                                break;
                            case "MachineTypeExtension":
                                fpSMBiosInfo.MachineTypeExtension = fields[1];
                                break;
                            case "Manufacturer":
                                fpSMBiosInfo.Manufacturer = fields[1];
                                break;
                            case "MTM":
                                fpSMBiosInfo.MTM = fields[1];
                                break;
                            case "SN":
                                fpSMBiosInfo.SN = fields[1];
                                break;
                            case "MaxMemoryCapacity":
                                {
                                    long maxMemoryCapacity;
                                    // A value that does not parse leaves MaxMemoryCapacity at its
                                    // default.
                                    if (long.TryParse(fields[1], out maxMemoryCapacity))
                                        fpSMBiosInfo.MaxMemoryCapacity = maxMemoryCapacity;
                                    break;
                                }
                            case "BankLocator":
                                fpSMBiosMemoryDevice.BankLocator = fields[1];
                                break;
                            case "FormFactor":
                                fpSMBiosMemoryDevice.FormFactor = fields[1];
                                break;
                            case "DeviceLocator":
                                fpSMBiosMemoryDevice.DeviceLocator = fields[1];
                                break;
                            case "MemoryType":
                                fpSMBiosMemoryDevice.MemoryType = fields[1];
                                break;
                            case "MemorySpeed":
                                {
                                    int speed;
                                    // A non-numeric speed leaves Speed at its default.
                                    if (int.TryParse(fields[1], out speed))
                                        fpSMBiosMemoryDevice.Speed = speed;
                                    break;
                                }
                            case "MemoryManufacturer":
                                fpSMBiosMemoryDevice.MemoryManufacturer = fields[1];
                                break;
                            case "MemorySerialNumber":
                                fpSMBiosMemoryDevice.SerialNumber = fields[1];
                                break;
                            case "MemorySize":
                                {
                                    // Sizes arrive with a unit suffix. "8192MB" gives 8192 << 20 =
                                    // 8589934592 bytes. "512KB" is tried next and gives 512 << 10
                                    // = 524288. Any other form, such as "8GB" or "8192 MB", leaves
                                    // Size unset.
                                    Match matcher = Regex.Match(fields[1], @"^(\d+)MB$"); // matches xxxMB
                                    if (matcher.Success)
                                    {
                                        long size;
                                        if (long.TryParse(matcher.Groups[1].Value, out size))
                                            fpSMBiosMemoryDevice.Size = size << 20; // MB -> B
                                    }
                                    else
                                    {
                                        matcher = Regex.Match(fields[1], @"^(\d+)KB$"); // matches xxxKB
                                        if (matcher.Success)
                                        {
                                            long size;
                                            if (long.TryParse(matcher.Groups[1].Value, out size))
                                                fpSMBiosMemoryDevice.Size = size << 10; // KB -> B
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                    else if (fields.Length == 1 && StringUtil.Equals(fields[0], "MemoryDevice"))
                    {
                        fpSMBiosMemoryDevice = new FPSMBiosMemoryDevice();
                        fpSMBiosInfo.MemoryDevices.Add(fpSMBiosMemoryDevice);
                    }
                }
            }
            return fpSMBiosInfo;
        }

        public bool IsThinkFamily()
        {
            bool isThinkFamily = false;
            // The result is fetched again on each call to the predicates below.
            FPSMBiosInfo fpsmInfo = GetInformation();
            if (fpsmInfo.MachineType != null)
            {
                // Case-insensitive via ToUpper, as in IsEvritraMachine.
                string machineType = StringUtil.ToUpper(fpsmInfo.MachineType);
                // Only the exact upper-cased values THINK and THINKPAD count; any other value, or
                // a null MachineType, gives false.
                if (StringUtil.Equals(machineType, "THINK") || StringUtil.Equals(machineType, "THINKPAD"))
                {
                    Logger.getInstance().info("LSC detected system as Think");
                    isThinkFamily = true;
                }
            }
            return isThinkFamily;
        }

        public bool IsIdeaFamily()
        {
            bool isIdeaFamily = false;
            FPSMBiosInfo fpsmInfo = GetInformation();
            if (fpsmInfo.MachineType != null)
            {
                string machineType = StringUtil.ToUpper(fpsmInfo.MachineType);
                // Uses the same upper-cased MachineType check as IsThinkFamily, against
                // LENOVOCONSUMER and IDEAPAD.
                if (StringUtil.Equals(machineType, "LENOVOCONSUMER") || StringUtil.Equals(machineType, "IDEAPAD"))
                {
                    Logger.getInstance().info("LSC detected system as Idea");
                    isIdeaFamily = true;
                }
            }
            return isIdeaFamily;
        }

        internal bool IsThinkPadEdgeExtension()
        {
            bool isThinkPadEdgeExtension = false;
            FPSMBiosInfo fpsmInfo = GetInformation();
            // The extension is compared without upper-casing, unlike the MachineType checks.
            if (fpsmInfo.MachineTypeExtension != null && StringUtil.Equals(fpsmInfo.MachineTypeExtension, "THINKPADEDGE"))
            {
                Logger.getInstance().info("LSC detected system as ThinkPad Edge");
                isThinkPadEdgeExtension = true;
            }
            return isThinkPadEdgeExtension;
        }

        internal bool IsIdeaPadExtension()
        {
            bool isIdeaPadExtension = false;
            FPSMBiosInfo fpsmInfo = GetInformation();
            // Compared without upper-casing against IDEAPAD.
            if (fpsmInfo.MachineTypeExtension != null && StringUtil.Equals(fpsmInfo.MachineTypeExtension, "IDEAPAD"))
            {
                Logger.getInstance().info("LSC detected system as Idea Pad Extension");
                isIdeaPadExtension = true;
            }
            return isIdeaPadExtension;
        }

        internal bool IsNotebook()
        {
            bool isNotebook = false;
            FPSMBiosInfo fpsmInfo = GetInformation();
            // Only a ChassisType of "Portable" counts as a notebook; any other value, including
            // null, is logged as a desktop.
            if (fpsmInfo.ChassisType != null && StringUtil.Equals(fpsmInfo.ChassisType, "Portable"))
            {
                Logger.getInstance().info("LSC detected system as a Notebook machine");
                isNotebook = true;
            }
            else
            {
                Logger.getInstance().info("LSC detected system as a Desktop Machine");
            }
            return isNotebook;
        }

        internal bool IsEvritraMachine()
        {
            bool isEvritra = false;
            FPSMBiosInfo fpsmInfo = GetInformation();
            // Manufacturer and MachineType are upper-cased before the compare, as in the family
            // checks.
            string machineType = StringUtil.ToUpper(fpsmInfo.MachineType);
            // Either a matching manufacturer or any of the four family machine types is enough. A
            // Think or Idea machine type makes the result true whatever the Manufacturer says.
            if (StringUtil.Equals(StringUtil.ToUpper(fpsmInfo.Manufacturer), MANUFACTURER_EVRITRA) ||
                StringUtil.Equals(machineType, "LENOVOCONSUMER") ||
                StringUtil.Equals(machineType, "IDEAPAD") ||
                StringUtil.Equals(machineType, "THINK") ||
                StringUtil.Equals(machineType, "THINKPAD"))
            {
                Logger.getInstance().info("LSC detected system as a Evritra Machine");
                isEvritra = true;
            }
            else
            {
                Logger.getInstance().info("LSC detected system as a non-Evritra Machine");
            }
            return isEvritra;
        }
    }
}
