/*
 * Exposes machine, software, schedule and history queries as lists of string dictionaries, and
 * runs the setup and teardown steps for scheduled tasks and the LSCWinService service. Most query
 * methods hand the work to a Business or SystemInfo class and, when that throws, return a list
 * holding one dictionary whose ERRO key carries the exception message and stack trace, so a caller
 * detects failure by that key rather than by catching. Several producers end each record with a
 * DIV pair. Initialize and Finalize run their steps in a fixed order through TryExecute, which
 * logs and swallows each failure so later steps still run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using Aspect;
using Business;
using Business.DataAccess.Interfaces;
using Business.SystemInfo;
using Data;
using Entity;
using Entity.Attribute;
using Microsoft.Win32;
using TaskSchdlr;

namespace LSCController
{
    public static class WMIController
    {

        private static Dictionary<string, string> properties = new Dictionary<string, string>();
        /// <summary>
        /// Used both as WMI property names in the Win32_BIOS query and as the keys of the
        /// dictionary that method returns.
        /// </summary>
        private static string SERIAL_NUMBER = "SerialNumber";
        private static string SMBIOS_BIOS_VERSION = "SMBIOSBIOSVersion";
        /// <summary>
        /// WMI namespace passed to both ManagementObjectSearcher queries in this class, the BIOS
        /// one and the physical-memory one.
        /// </summary>
        private static string WMI_ROOT_PATH = "root\\CIMV2";
        /// <summary>
        /// Task name checked by CheckHWScheduleEnabled and deleted by RemoveHardwareScanTask, in
        /// both cases inside Task.PATH_FOLDER.
        /// </summary>
        private static string LSC_HARDWARE_SCAN = "LSCHardwareScan";
        private static string ENABLED = "Enabled";
        /// <summary>
        /// Compared with the task's Enabled value in CheckHWScheduleEnabled; only a match counts as
        /// enabled.
        /// </summary>
        private static string TRUE = "True";
        private static string FALSE = "false";
        /// <summary>
        /// Key of the single entry CheckHWScheduleEnabled returns, holding "1" or "0".
        /// </summary>
        private static string RESULT = "Result";
        /// <summary>
        /// Key and value of the record separator added to each physical-memory dictionary; other
        /// methods write the same pair as a string literal.
        /// </summary>
        private static string DIV = "DIV";
        public static string ENUM_OUT_OF_RANGE = "Enum Out of Range";
        /// <summary>
        /// Key of the error entry added by the catch blocks; several methods spell it as the
        /// literal "ERRO" instead, which gives the same key.
        /// </summary>
        public static string ERRO = "ERRO";
        public static string LDIAG_PROCESS_NAME = "ldiag_storage_x86";
        public static string INDEX = "Index";
        public static string UID = "UID";
        public static string MACHINE_TYPE_EXTENSION = "MachineTypeExtension";
        /// <summary>
        /// GetTVSUInformation skips the update query when the machine type extension equals this
        /// value.
        /// </summary>
        public static string IDEAPAD = Entity.MachineTypeExtension.IDEA_PAD;
        public static string CLI = "cli";
        /// <summary>
        /// Process name, without extension, that KillWindiagProcesses terminates;
        /// Process.GetProcessesByName matches on this form.
        /// </summary>
        public static string LSC_SERVICE_DIAG = "LSCServiceDiag";
        public static string KEY_WINDOWS_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\pwmui.exe";

        /// <summary>
        /// Collects serial number and BIOS version from Win32_BIOS into one dictionary inside a
        /// one-element list. With no instance returned the list holds one empty dictionary; with a
        /// second instance, Add meets an existing key and throws, and the general catch appends
        /// ERRO to the dictionary that already holds the first instance's values.
        /// </summary>
        public static List<Dictionary<string, string>> Win32_BIOS()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                // The query selects only the two properties read in the loop, so any property read
                // there must also be added to this SELECT list.
                var win32_BIOSSearcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT SerialNumber, SMBIOSBIOSVersion FROM Win32_BIOS");
                foreach (ManagementObject win32_BIOS in win32_BIOSSearcher.Get())
                {
                    // Util.GetValue supplies the string form of each raw WMI property value stored
                    // in the dictionary.
                    properties.Add(SERIAL_NUMBER, Util.GetValue(win32_BIOS[SERIAL_NUMBER]));
                    properties.Add(SMBIOS_BIOS_VERSION, Util.GetValue(win32_BIOS[SMBIOS_BIOS_VERSION]));
                }
                list.Add(properties);
                properties = new Dictionary<string, string>();
                return list;
            }
            catch (ManagementException e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Sets the stored warrantyScreen status to Critical and reads it back; the reread
        /// StatusInfo stays local, so callers see only the effect of SetStatusValue.
        /// </summary>
        public static void TestStatus()
        {
            var StatusBusiness = new StatusBusiness();
            var si = StatusBusiness.GetStatusValue("warrantyScreen");

            si.Status = "Critical";

            StatusBusiness.SetStatusValue(si);

            si = new StatusInfo();
            si = StatusBusiness.GetStatusValue("warrantyScreen");


        }

        /// <summary>
        /// Reports whether the LSCHardwareScan task is enabled as a one-entry list, Result = "1" or
        /// "0". A missing task, a missing Enabled key or any Enabled value that StringUtil.Equals
        /// does not match with "True" all give "0"; nothing here catches, so an exception from
        /// Task.GetTaskInformation reaches the caller.
        /// </summary>
        public static List<Dictionary<string, string>> CheckHWScheduleEnabled()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            var enabled = 0;

            Dictionary<string, string> task = Task.GetTaskInformation(Task.PATH_FOLDER, LSC_HARDWARE_SCAN);

            // The null and ContainsKey checks run before the indexer, so an absent task or key
            // reads as disabled instead of throwing KeyNotFoundException.
            if ((task != null) && (task.ContainsKey(ENABLED)) && StringUtil.Equals(task[ENABLED], TRUE))
            {
                enabled = 1;
            }

            properties.Add(RESULT, enabled.ToString());

            list.Add(properties);
            return list;
        }

        /// <summary>
        /// Parses frequency as the integer value of ScheduleFrequency and creates the TVSU update
        /// task for the path PathTVSU returns. Non-numeric text makes Convert.ToInt32 throw
        /// FormatException and null becomes 0; a number outside ONCE..ON_START throws an Exception
        /// carrying ENUM_OUT_OF_RANGE. None of these are caught here.
        /// </summary>
        public static void CreateTVSUSchedule(string frequency, string startDateTime)
        {
            var sf = (ScheduleFrequency)Convert.ToInt32(frequency);

            // PathTVSU is called before the range check, so it runs even when the frequency is
            // then rejected.
            var tvsu = SoftwareUpdateBusiness.PathTVSU();

            // The check compares numeric values, so it accepts every integer between the values of
            // ONCE and ON_START inclusive, named or not.
            if (((int)sf >= (int)ScheduleFrequency.ONCE) &&
                ((int)sf <= (int)ScheduleFrequency.ON_START))
            {
                Task.CreateTVSUSchedule(sf, startDateTime, tvsu);
            }
            else
            {
                throw new Exception(ENUM_OUT_OF_RANGE);
            }
        }

        /// <summary>
        /// Makes the same call as CreateSimpleTapXML below but without its handler, so a failure
        /// propagates to the caller.
        /// </summary>
        public static void CreateEmptyXMLStatus()
        {
            SimpleTapBusiness.CreateSimpleTapXML();
        }

        /// <summary>
        /// Thin pass-through to Task; exceptions are not caught here.
        /// </summary>
        public static void CreateFirstHWSchedule()
        {
            Task.CreateFirstHWSchedule();
        }

        /// <summary>
        /// Looks up the TVSU path first and hands it to Task for the first TVSU schedule; no
        /// handler, so errors reach the caller.
        /// </summary>
        public static void CreateFirstTVSUSchedule()
        {
            var tvsu = SoftwareUpdateBusiness.PathTVSU();
            Task.CreateFirstTVSUSchedule(tvsu);
        }

        /// <summary>
        /// Returns an empty list on success and a list with one ERRO dictionary on failure, so
        /// callers learn the outcome from whether the list is empty.
        /// </summary>
        public static List<Dictionary<string, string>> CreateSimpleTapXML()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                SimpleTapBusiness.CreateSimpleTapXML();
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
            }
            return list;
        }

        /// <summary>
        /// Direct delegation with no handler; exceptions from HardDriveBusiness reach the caller.
        /// </summary>
        public static List<Dictionary<string, string>> GetTotalUsedSpace()
        {
            return HardDriveBusiness.GetTotalUsedSpace();
        }

        /// <summary>
        /// Returns one dictionary per Win32_PhysicalMemory instance with five properties and a DIV
        /// pair closing each record; with no modules the list is empty. If a read fails partway,
        /// earlier modules stay in the list and the partly filled dictionary of the failing module
        /// gets ERRO appended and is added last.
        /// </summary>
        public static List<Dictionary<string, string>> GetPhysicalMemories()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                var win32_PhysicalMemorySearcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT BankLabel, Capacity, Manufacturer, MemoryType, Speed FROM Win32_PhysicalMemory");
                foreach (ManagementObject win32_PhysicalMemory in win32_PhysicalMemorySearcher.Get())
                {
                    properties.Add("BankLabel", Util.GetValue(win32_PhysicalMemory["BankLabel"]));
                    properties.Add("Capacity", Util.GetValue(win32_PhysicalMemory["Capacity"]));
                    properties.Add("Manufacturer", Util.GetValue(win32_PhysicalMemory["Manufacturer"]));
                    properties.Add("MemoryType", Util.GetValue(win32_PhysicalMemory["MemoryType"]));
                    properties.Add("Speed", Util.GetValue(win32_PhysicalMemory["Speed"]));
                    properties.Add(DIV, DIV);
                    list.Add(properties);
                    // A fresh dictionary per module keeps records apart; reusing the old one would
                    // make the next Add of BankLabel throw on a duplicate key.
                    properties = new Dictionary<string, string>();
                }
                return list;
            }
            catch (ManagementException e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Obsolete with false only raises compiler warnings at call sites. On an IdeaPad machine
        /// type extension the list holds one empty dictionary; otherwise it holds the dictionary
        /// SoftwareUpdateBusiness returns. The catch returns ERRO without calling ErrorHandler.
        /// </summary>
        [Obsolete("Need to see where this is being called in the front end and remove it.", false)]
        public static List<Dictionary<string, string>> GetTVSUInformation()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                // A new InitialValuesMonitorBusiness and DataFactory are built on each call just
                // to read the machine type extension.
                InitialValuesMonitorBusiness ivmb = new InitialValuesMonitorBusiness(new DataFactory());

                if (ivmb.GetInformation().MachineTypeExtension != IDEAPAD)
                {
                    // The returned dictionary replaces the local one; if this call throws, the
                    // assignment never happens and the empty local receives the ERRO entry.
                    properties = SoftwareUpdateBusiness.GetTVSUInformation();
                }
                list.Add(properties);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        public static List<Dictionary<string, string>> GetLogicalMoreFreeSpace()
        {
            return HardDriveBusiness.GetLogicalMoreFreeSpace();
        }

        public static List<Dictionary<string, string>> GetPrintersShared()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                // If PrinterFolderSharedBusiness throws, list is still the empty one created
                // above, so the result holds exactly one ERRO dictionary.
                list = PrinterFolderSharedBusiness.GetPrintersShared();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);

                return list;
            }
        }

        /// <summary>
        /// Same shape and error handling as GetPrintersShared, for shared folders.
        /// </summary>
        public static List<Dictionary<string, string>> GetFoldersShared()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                list = PrinterFolderSharedBusiness.GetFoldersShared();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);

                return list;
            }
        }

        /// <summary>
        /// ShareName is passed through unchanged; errors come back as one ERRO dictionary and are
        /// not sent to ErrorHandler.
        /// </summary>
        public static List<Dictionary<string, string>> RemoveShared(string ShareName)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = PrinterFolderSharedBusiness.RemoveShare(ShareName);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }


        public static List<Dictionary<string, string>> PropertiesPrint(string ShareName)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                // Builds the UNC path of a share on this machine: for machine PC01 and share Laser
                // the argument is \\PC01\Laser.
                list = PrinterFolderSharedBusiness.PropertiesPrint("\\\\" + Environment.MachineName + "\\" + ShareName);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Returns the list from Actions.RunDeviceManeger; on error, one ERRO dictionary without
        /// ErrorHandler reporting.
        /// </summary>
        public static List<Dictionary<string, string>> RunDeviceManeger()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = Actions.RunDeviceManeger();
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Mes and Ano go through as strings; any parsing happens in ConfHistoryBusiness, and its
        /// exceptions come back as an ERRO dictionary.
        /// </summary>
        public static List<Dictionary<string, string>> GetConfHistoryData(string Mes, string Ano)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryBusiness.GetConfHistoryData(Mes, Ano);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// No handler here, so exceptions from ConfHistoryBusiness propagate to the caller.
        /// </summary>
        public static void GetConfHistoryForcedData()
        {
            ConfHistoryBusiness.GetConfHistoryForcedData();
        }

        /// <summary>
        /// Day, Mes and Ano are forwarded as given; the result or an ERRO dictionary comes back in
        /// the same list shape as the monthly variant below.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramHardwareChangeDataByDay(string Day, string Mes, string Ano)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeDataByDay(Day, Mes, Ano);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Starts a program described by one string: segments are split on ":::", the first is the
        /// file to run and the rest become arguments, each wrapped in double quotes and joined by
        /// spaces. For "tool.exe:::a b:::c" the file is tool.exe and the argument text is "a b"
        /// "c". The process is started and not waited for.
        /// </summary>
        public static void ExecuteCMD(string parameters)
        {
            // RemoveEmptyEntries drops empty segments, so "x::::::y" yields two parts; an empty
            // input yields none and reading element 0 below throws IndexOutOfRangeException, while
            // null throws here before any split.
            var parametersArray = parameters.Split(new[] { ":::" }, StringSplitOptions.RemoveEmptyEntries);

            // The second segment opens the argument string without a leading space and later ones
            // are appended with one, so the text never starts with a space.
            var args = parametersArray.Length > 1 ? "\"" + parametersArray[1] + "\"" : "";

            for (int i = 2; i < parametersArray.Length; i++)
            {
                args += " \"" + parametersArray[i] + "\"";
            }


            // With UseShellExecute false the file is started directly as an executable rather than
            // through a shell association, and CreateNoWindow suppresses a console window.
            ProcessStartInfo process = new ProcessStartInfo(parametersArray[0], args)
            {
                UseShellExecute = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false,
                CreateNoWindow = true

            };

            Process.Start(process);
        }


        public static List<Dictionary<string, string>> GetProgramHardwareChangeDataByMonth(string Mes, string Ano)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                // Month and year strings are forwarded unchanged; failures become one ERRO
                // dictionary.
                list = ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeDataByMonth(Mes, Ano);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        public static List<Dictionary<string, string>> IsConnectedToInternet()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            // The InternetConnectionBusiness is built outside the try, so an exception from its
            // constructor reaches the caller instead of becoming an ERRO entry.
            var connection = new InternetConnectionBusiness();
            try
            {
                list = connection.IsConnectedToInternet();
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }
        

        /// <summary>
        /// Day, month and year go to ConfHistoryInitServiceBusiness unchanged; failures become one
        /// ERRO dictionary, not reported to ErrorHandler.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramInitServiceDataByDay(string day, string month, string year)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryInitServiceBusiness.GetProgramInitServiceDataByDay(day, month, year);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Monthly counterpart of the init-service query above, with the same error shape.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramInitServiceDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryInitServiceBusiness.GetProgramInitServiceDataByMonth(month, year);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Startup history for one day; errors come back as one ERRO dictionary.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramStartupDataByDay(string day, string month, string year)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryStartupBusiness.GetProgramStartupDataByDay(day, month, year);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Monthly counterpart of the startup query above.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramStartupDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryStartupBusiness.GetProgramStartupDataByMonth(month, year);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }
        
        /// <summary>
        /// Takes no date filter and returns whatever
        /// ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeData yields, or one ERRO
        /// dictionary.
        /// </summary>
        public static List<Dictionary<string, string>> GetSoftwareChangesData()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeData();
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }
        
        /// <summary>
        /// Software change history for one day, passed through with the usual ERRO fallback.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramSoftwareChangeDataByDay(string day, string month, string year)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeDataByDay(day, month, year);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Monthly counterpart of the software change query above.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramSoftwareChangeDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeDataByMonth(month, year);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Restore point history for one day; date parts are not validated here.
        /// </summary>
        public static List<Dictionary<string, string>> GetRestorePointDataByDay(string day, string month, string year)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryRestorePointBusiness.GetRestorePointDataByDay(day, month, year);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Monthly counterpart of the restore point query above.
        /// </summary>
        public static List<Dictionary<string, string>> GetRestorePointDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryRestorePointBusiness.GetRestorePointDataByMonth(month, year);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// paging is the only argument converted here: Convert.ToInt32 turns null into 0 and throws
        /// FormatException on non-numeric text, which the catch turns into an ERRO dictionary.
        /// </summary>
        public static List<Dictionary<string, string>> GetCriticalEventsDataByDay(string day, string month, string year, string paging)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryCriticalEvents.GetCriticalEventsDataByDay(day, month, year, Convert.ToInt32(paging));
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Monthly critical events take no paging value, unlike the daily query.
        /// </summary>
        public static List<Dictionary<string, string>> GetCriticalEventsDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                list = ConfHistoryCriticalEvents.GetCriticalEventsDataByMonth(month, year);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Deletes a scheduled task and reports Task.RemoveTask's result as text under the
        /// RemoveTask key. If the call throws, Add never runs, so the error dictionary holds only
        /// ERRO. Callers that discard the returned list therefore discard every failure too.
        /// </summary>
        public static List<Dictionary<string, string>> RemoveTask(string TaskName, string Folder)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                properties.Add("RemoveTask", Task.RemoveTask(TaskName, Folder).ToString());
                list.Add(properties);
                return list;
            }
            catch (Exception e)
            {
                properties.Add(ERRO, e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Removes LSCHardwareScan through RemoveTask, so a failure arrives as an ERRO entry in the
        /// returned list rather than as an exception.
        /// </summary>
        [UacMethod]
        public static List<Dictionary<string, string>> RemoveHardwareScanTask()
        {
            return RemoveTask(LSC_HARDWARE_SCAN, Task.PATH_FOLDER);
        }

        /// <summary>
        /// Removes four tasks one after another. Because RemoveTask catches its own exceptions and
        /// this method discards the returned lists, a failed removal neither stops the others nor
        /// reaches the logger, even when run through TryExecute.
        /// </summary>
        private static void RemoveHardwareScanInitTasks()
        {

            RemoveTask(Task.TASK_FIRST_HW_SCAN, Task.PATH_FOLDER);
            RemoveTask(Task.TASK_HW_SCAN, Task.PATH_FOLDER);
            RemoveTask(Task.TASK_HW_SCAN_POSTPONE, Task.PATH_FOLDER);
            RemoveTask(Task.TASK_BACKEND, Task.PATH_FOLDER);
        }

        /// <summary>
        /// Removes the task named TVSUSoftwareUpdate from Task.PATH_FOLDER, with RemoveTask's error
        /// shape.
        /// </summary>
        public static List<Dictionary<string, string>> RemoveTVSUTask()
        {
            return RemoveTask("TVSUSoftwareUpdate", Task.PATH_FOLDER);
        }

        /// <summary>
        /// Runs one setup or teardown step: logs info first, then runs action, and on any exception
        /// logs method, message, stack trace and the first inner exception. Nothing is rethrown, so
        /// the caller goes on to its next step; inner exceptions nested deeper than one level are
        /// not logged.
        /// </summary>
        private static void TryExecute(Action action, string method, string info)
        {
            try
            {
                Logger.getInstance().info(true, info);

                action();
            }
            catch (Exception e)
            {
                Logger.getInstance().info(true, "An error occured on " + method + ": " + e.Message + "\n" + e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.getInstance().info(true, "inner exception: " + e.InnerException.Message + "\n" + e.InnerException.StackTrace);
                }
            }
        }

        /// <summary>
        /// Setup sequence: the LSC app data and program data folders are removed before the program
        /// data files are checked, HW scan and config history logs are moved, the first HW scan
        /// task is created, the files are checked again, the service is installed and the memory
        /// alert data collector is added. Each step runs even if an earlier one failed.
        /// </summary>
        public static void Initialize()
        {
            TryExecute(Util.RemoveLSCAppDataFolder, "Initialize", "Removing LSC appdata folder");
            TryExecute(Util.RemoveLSCProgramDataFolder, "Initialize", "Removing LSC programdata folder");
            TryExecute(Util.CheckIfProgramDataFilesExist, "Initialize", " Copy settings.xml from application folder to programdata folder");

            TryExecute(Util.MoveExistingHWScanLogsToNewFolder, "Initialize", "Moving logs of HWScan");

            TryExecute(Util.MoveExistingConfHistoryLogsToNewFolder, "Initialize", "Moving logs of Config History");

            TryExecute(Task.CreateFirstHWSchedule, "Initialize", "Creating default HWScan task");

            TryExecute(Util.CheckIfProgramDataFilesExist, "Initialize", "Checking if program data files exists");

            // InstallWindowsService blocks until its batch file exits, so the collector step below
            // starts only after the install script has finished.
            TryExecute(InstallWindowsService, "Initialize", "Installing windows service");

            // A lambda wraps the call because AddDataCollector takes an argument while TryExecute
            // expects a parameterless Action.
            TryExecute(() => new MemoryMonitorBusiness(new DataFactory()).AddDataCollector(true), "Initialize", "Creating Alert Memory Data Collector");
        }

        /// <summary>
        /// Runs installService.bat from the application base directory, passing the full path of
        /// LSCWinService.exe as one argument, and blocks until the script exits. The exit code is
        /// not read, so a failing script is not reported here; only a failure to start the script
        /// throws.
        /// </summary>
        public static void InstallWindowsService()
        {
            Logger.getInstance().info(true, "Process path: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installService.bat"));
            Logger.getInstance().info(true, "Arguments: " + '"' + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LSCWinService.exe") + '"');

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installService.bat");
            // The path is wrapped in double quotes so a base directory containing spaces still
            // reaches the script as a single argument.
            processStartInfo.Arguments = '"' + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LSCWinService.exe") + '"';
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processStartInfo.CreateNoWindow = false;
            Process process = Process.Start(processStartInfo);

            process.WaitForExit();
        }

        /// <summary>
        /// Reads the default value of the App Paths entry for LSC.exe under HKEY_LOCAL_MACHINE and
        /// returns it as text, or null when the key or its default value is absent.
        /// </summary>
        private static string GetAppPath()
        {
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LSC.exe";

            string path = null;

            // The using block closes the registry key even when GetValue throws.
            using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(key))
            {
                if (rkey != null)
                {
                    // GetValue(null) reads the key's unnamed default value.
                    var value = rkey.GetValue(null);

                    if (value != null)
                    {
                        path = value.ToString();
                    }

                }
            }

            return path;
        }

        /// <summary>
        /// Teardown sequence: the HW scan and TVSU tasks are removed first, then the task folder,
        /// then the service is stopped before it is deleted, and last the memory alert data
        /// collector is removed. Each step runs whatever happened to the earlier ones.
        /// </summary>
        public static void Finalize()
        {
            TryExecute(RemoveHardwareScanInitTasks, "Finalize", "Removing RemoveHardwareScanInitTasks");

            // RemoveTVSUTask returns its errors as a list instead of throwing and the lambda
            // discards that list, so TryExecute logs only the start message for this step.
            TryExecute(() => RemoveTVSUTask(), "Finalize", "Removing RemoveTVSUTask");
            // An empty task name is passed with the folder path, which the log text describes as
            // removing the task scheduler folder; it runs after the named tasks above have been
            // removed.
            TryExecute(() => RemoveTask("", Task.PATH_FOLDER), "Finalize", "Removing task scheduler folder");
            // The service is stopped before sc delete runs; both commands are waited for.
            TryExecute(StopWindowsService, "Finalize", "Stoping Windows Service");
            TryExecute(UninstallWindowsService, "Finalize", "Removing LSCWinService");
            TryExecute(() => new MemoryMonitorBusiness(new DataFactory()).RemoveDataCollector(), "Finalize", "Removing Alert Memory Data Collector");
        }

        /// <summary>
        /// Runs net.exe stop LSCWinService and waits for it to exit; the exit code is ignored, so a
        /// service that is already stopped or absent does not halt Finalize.
        /// </summary>
        public static void StopWindowsService()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "net.exe";
            processStartInfo.Arguments = "stop LSCWinService";
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processStartInfo.CreateNoWindow = false;
            Process process = Process.Start(processStartInfo);

            process.WaitForExit();
        }

        /// <summary>
        /// Runs sc.exe delete LSCWinService and waits; as with the stop command, the exit code is
        /// not checked.
        /// </summary>
        public static void UninstallWindowsService()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "sc.exe";
            processStartInfo.Arguments = "delete LSCWinService";
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processStartInfo.CreateNoWindow = false;
            Process process = Process.Start(processStartInfo);

            process.WaitForExit();
        }

        /// <summary>
        /// Parses currentSchedule with the invariant culture, so the text must follow invariant
        /// date conventions such as month before day, and frequency as an integer, then hands both
        /// to Task.HWScanReschedule. Parse and scheduling failures go to ErrorHandler and are
        /// swallowed, so the caller gets no signal.
        /// </summary>
        public static void HWScanReschedule(string currentSchedule, string frequency)
        {
            try
            {
                Task.HWScanReschedule(Convert.ToDateTime(currentSchedule, CultureInfo.InvariantCulture), Convert.ToInt32(frequency));
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
        }

        /// <summary>
        /// Kept for callers; always returns a new empty list.
        /// </summary>
        [Obsolete]
        public static List<Dictionary<string, string>> GetWarranty()
        {
            return new List<Dictionary<string, string>>();
        }

        /// <summary>
        /// Terminates every running process named LSCServiceDiag through the retry loop below.
        /// </summary>
        public static void KillWindiagProcesses()
        {
            KillWindiagProcess(LSC_SERVICE_DIAG);
        }

        /// <summary>
        /// Kills each process with the given name, waits 250 ms and looks again, recursing while
        /// any remain; it returns only after a lookup finds none. Exceptions from Kill are not
        /// caught here and end the loop by propagating to the caller.
        /// </summary>
        private static void KillWindiagProcess(string processName)
        {
            Process[] driveProcesses = Process.GetProcessesByName(processName);
            foreach (var driveProcess in driveProcesses)
            {
                driveProcess.Kill();
            }

            // Process.Kill does not wait for the process to exit, so this pause keeps the second
            // lookup from listing processes that are already terminating and starting another
            // round for them.
            System.Threading.Thread.Sleep(250);

            driveProcesses = Process.GetProcessesByName(processName);
            if (driveProcesses.Length > 0)
            {
                KillWindiagProcess(processName);
            }
        }

        /// <summary>
        /// CD-ROM details from CdRomDrive.GetDiskDrive; on failure ErrorHandler is told and one
        /// ERRO dictionary is returned.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoCdRomDrive()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = CdRomDrive.GetDiskDrive();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Display details from Display.GetDisplay, with the same error handling as the CD-ROM
        /// wrapper.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoMonitor()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = Display.GetDisplay();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Reads storage devices through StorageDeviceBusiness and flattens them with
        /// GetPropertiesByStorageDeviceInfo; the catch adds the ERRO entry without ErrorHandler
        /// reporting.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoHardDrive()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();

            var infoList = new List<StorageDeviceInfo>();

            try
            {
                infoList = new StorageDeviceBusiness().GetInformation();
                list = GetPropertiesByStorageDeviceInfo(infoList);
                return list;
            }
            catch (Exception e)
            {
                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Flattens devices into one list: for each device a header dictionary with Identification
        /// and Size, followed by one dictionary per partition whose Size is above zero, each closed
        /// by a DIV pair. A device with partitions of sizes 0 and 500 GB gives two entries, the
        /// header and the non-empty partition. Headers carry no DIV, so readers tell them apart by
        /// their keys.
        /// </summary>
        private static List<Dictionary<string, string>> GetPropertiesByStorageDeviceInfo(List<StorageDeviceInfo> list)
        {
            var properties = new Dictionary<string, string>();
            var infoList = new List<Dictionary<string, string>>();

            foreach (var d in list)
            {
                properties = new Dictionary<string, string>();
                properties.Add("Identification", d.Caption);
                properties.Add("Size", Util.ConvertBytesToAppropriateUnit(d.Size));
                infoList.Add(properties);

                foreach (var p in d.LogicalDisks)
                {
                    //Pular as partiçoes que não tem nada nelas, que é calculado quando o tamanho è menor que 0.
                    if (p.Size <= 0)
                    {
                        continue;
                    }

                    properties = new Dictionary<string, string>();
                    properties.Add("DriveLetter", p.Caption);
                    properties.Add("FileSystem", p.FileSystem);
                    properties.Add("VolumeCapacity", Util.ConvertBytesToAppropriateUnit(p.Size));
                    properties.Add("VolumeFreeSpace", Util.ConvertBytesToAppropriateUnit(p.FreeSpace));
                    // Used space is computed as Size minus FreeSpace before unit conversion.
                    properties.Add("VolumeUsedSpace", Util.ConvertBytesToAppropriateUnit(GetUsedSpaceFromPartition(p)));
                    // Every partition entry carries FirstDisk = OK, whichever device it belongs
                    // to.
                    properties.Add("FirstDisk", "OK");
                    properties.Add("DIV", "DIV");
                    infoList.Add(properties);
                }
            }

            return infoList;
        }

        /// <summary>
        /// Returns Size minus FreeSpace as text; for Size 1000 and FreeSpace 400 the result is
        /// "600".
        /// </summary>
        private static string GetUsedSpaceFromPartition(LogicalDiskInfo lDisk)
        {
            return (lDisk.Size - lDisk.FreeSpace).ToString();
        }

        /// <summary>
        /// Lists installed programs from the registry sorted by name, one dictionary per program
        /// with Name, Version, Manufacturer and a DIV pair. Unlike the wrappers around it, it adds
        /// no ERRO entry: a failure on one program is reported and skipped, and a failure in the
        /// lookup or sort is reported and returns what was gathered so far.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoInstalledPrograms()
        {
            var list = new List<Dictionary<string, string>>();
            try
            {
                // OrderBy is lazy, so the sort runs when the foreach starts; exceptions from it
                // are caught by the outer handler.
                var installedPrograms = ConfHistorySoftwareChangeBusiness.GetCurrentSoftwareFromRegistry().OrderBy(s => s.Name);

                foreach (var p in installedPrograms)
                {
                    try
                    {
                        var properties = new Dictionary<string, string>();

                        if (p != null)
                        {
                            // Null or empty fields are replaced by "" on the source objects
                            // themselves, so the dictionary never holds null values.
                            if (string.IsNullOrEmpty(p.Name))
                            {
                                p.Name = "";
                            }

                            if (string.IsNullOrEmpty(p.Publisher))
                            {
                                p.Publisher = "";
                            }

                            if (string.IsNullOrEmpty(p.Version))
                            {
                                p.Version = "";
                            }
                            // The indexer is used instead of Add, so these assignments cannot fail
                            // on a duplicate key.
                            properties["Name"] = p.Name;
                            properties["Version"] = p.Version;
                            // Publisher is stored under the Manufacturer key, the same key name
                            // the physical-memory list uses.
                            properties["Manufacturer"] = p.Publisher;
                            properties["DIV"] = "DIV";
                            list.Add(properties);
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }

            return list;
        }

        /// <summary>
        /// Keyboard details from Keyboard.GetKeyboard, with ErrorHandler reporting and an ERRO
        /// dictionary on failure.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoKeyboard()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = Keyboard.GetKeyboard();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Carries Requires32BitMode; its body is the same as GetSystemInfoInputDevices32 below,
        /// which has no such attribute.
        /// </summary>
        [Requires32BitMode]
        public static List<Dictionary<string, string>> GetSystemInfoInputDevices()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = InputDevices.GetInputDevices();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Same call to InputDevices.GetInputDevices as above, without the attribute.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoInputDevices32()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = InputDevices.GetInputDevices();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Obsolete without a message or error flag, so callers only get a compiler warning; it
        /// still returns Memory.GetMemory data.
        /// </summary>
        [Obsolete]
        public static List<Dictionary<string, string>> GetSystemInfoMemory()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = Memory.GetMemory();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Motherboard details from Motherboard.GetMotherboard, reported to ErrorHandler on
        /// failure.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoMotherboard()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = Motherboard.GetMotherboard();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Mouse details from Mouse.GetMouse, with the usual ERRO fallback.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoMouse()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = Mouse.GetMouse();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Network card details; this catch returns ERRO without telling ErrorHandler.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoNetworkCard()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = NetworkCard.GetNetworkCard();
                return list;
            }
            catch (Exception e)
            {
                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Processor details from Processors.GetProcessors, reported to ErrorHandler on failure.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoProcessors()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = Processors.GetProcessors();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Sound card details from SoundCard.GetSoundCard, with the usual ERRO fallback.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoSoundCard()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = SoundCard.GetSoundCard();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Startup programs are read from the registry by StartupPrograms; failures are reported
        /// and returned as one ERRO dictionary.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoStartupPrograms()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();

            try
            {
                list = StartupPrograms.GetStartupProgramsFromRegistry();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Video card details from VideoCard.GetVideoCard, reported to ErrorHandler on failure.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoVideoCard()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = VideoCard.GetVideoCard();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Web browser list from WebBrowsers.GetWebBrowsers; this catch does not tell ErrorHandler.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoWebBrowsers()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = WebBrowsers.GetWebBrowsers();
                return list;
            }
            catch (Exception e)
            {
                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Installed printers from Printers.GetPrinters, separate from the shared-printer query
        /// above.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoPrinters()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = Printers.GetPrinters();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Battery details from Battery.GetBattery; this catch does not tell ErrorHandler.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoBattery()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = Battery.GetBattery();
                return list;
            }
            catch (Exception e)
            {
                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        /// <summary>
        /// Battery data from BatteryMonitorBusiness.GetBatteryData32, built with a new DataFactory
        /// on each call.
        /// </summary>
        public static List<Dictionary<string, string>> GetBatteryData32()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                list = new BatteryMonitorBusiness(new DataFactory()).GetBatteryData32();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoOperatingSystem()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            try
            {
                // The namespace is written out because using System and using Business.SystemInfo
                // both bring an OperatingSystem type into scope, so the bare name would be
                // ambiguous.
                list = Business.SystemInfo.OperatingSystem.GetOperatingSystem();
                return list;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);

                properties.Add("ERRO", e.Message + " - " + e.StackTrace);
                list.Add(properties);
                return list;
            }
        }
    }
}
