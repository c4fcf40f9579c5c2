/*
 * Gathers operating-system details for each Win32_OperatingSystem row returned by WMI into a
 * string dictionary per row. Each record mixes WMI properties with process-wide values (service
 * pack, current identity), a DirectX version inferred from the OS version, Windows Experience
 * Index scores, Windows Update settings read from the registry and the event log, and the
 * system-restore flag. Optional parts are guarded so that a failure there is passed to
 * ErrorHandler and the record is still added with fewer keys. Registry and event-log reads go
 * through the WindowsRegistry and Data helpers.
 */
using System.Collections.Generic;
using System;
using System.Security.Principal;
using System.Management;
using System.Linq;
using Microsoft.Win32;
using WindowsRegistry;
using System.IO;
using System.Diagnostics.Eventing.Reader;
using Data;
using System.Globalization;

namespace Business.SystemInfo
{
    public class OperatingSystem
    {
        /// <summary>
        /// Members take the values 0 to 4 in declared order and are matched to
        /// WinSATAssessmentState; for example 2 prints as "Incoherent With Hardware" once
        /// underscores become spaces, and a number outside 0 to 4 prints as that number.
        /// </summary>
        private enum EAssessmentState
        {
	        State_Unknown,
	        Valid,
	        Incoherent_With_Hardware,
	        No_Assessment_Available,
	        Invalid
        }

        /// <summary>
        /// Reads RPSessionInterval under the SystemRestore key. If the key or the value is absent,
        /// the call throws instead of returning false, and GetOperatingSystem catches that.
        /// </summary>
        public static bool IsSystemProtectionEnabled()
        {
            bool ret = false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore"))
            {
                string value = key.GetValue("RPSessionInterval").ToString();
                // The "0" test runs after the "1" test, so a value containing both digits, such as
                // "10", ends up false, and a value with neither digit also gives false.
                if (value.Contains("1")) ret = true;
                if (value.Contains("0")) ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns one dictionary per WMI row. The searcher and collection are disposed only after
        /// the loop finishes.
        /// </summary>
        public static List<Dictionary<string, string>> GetOperatingSystem()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            string query = "SELECT * FROM Win32_OperatingSystem";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject objeto in collection)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties["Name"] = Util.GetValue(objeto["Caption"]);
                // Comes from the running process's Environment rather than the WMI row, so every
                // row gets the same service pack.
                properties["ServicePack"] = Environment.OSVersion.ServicePack;
                properties["BuildNumber"] = Util.GetValue(objeto["BuildNumber"]);
                properties["DirectXVersion"] = GetDirectXVersion();
                properties["WindowsDirectory"] = Util.GetValue(objeto["WindowsDirectory"]);
                properties["SystemDirectory"] = Util.GetValue(objeto["SystemDirectory"]);
                properties["SystemName"] = Util.GetValue(objeto["CSName"]);
                properties["UserName"] = WindowsIdentity.GetCurrent().Name;

                // Adds the score keys only when WinSAT reports at least one positive score;
                // otherwise the record has no score keys.
                GetInformationWindowsExperienceIndex(properties);

                // All three reads share one try block, so if GetAutomaticUpdate throws,
                // Lastchecked and SystemRestoreEnabled are also missing. The exception goes to
                // ErrorHandler and the record is still added.
                try
                {
                    properties["AutomaticUpdates"] = GetAutomaticUpdate();
                    properties["Lastchecked"] = GetLastCheckUpdate();
                    properties["SystemRestoreEnabled"] = IsSystemProtectionEnabled() ? "True" : "False";
                }
                catch (Exception e)
                {
                    ErrorHandler.getInstance().Handle(e);
                }

                // A fixed DIV entry ends each record, as in the other SystemInfo lists.
                properties["DIV"] = "DIV";
                list.Add(properties);
            }
            collection.Dispose();
            searcher.Dispose();

            return list;
        }

        /// <summary>
        /// Infers the version from the OS version number alone and does not query DirectX. For
        /// example, 6.0 gives "10", 6.1 or any major above 6 gives "11", and a major below 6 gives
        /// an empty string.
        /// </summary>
        private static string GetDirectXVersion()
        {
            System.OperatingSystem osVersion = Environment.OSVersion;
            string resp = String.Empty;
            try
            {
                if (osVersion.Version.Major >= 6)
                {
                    if (osVersion.Version.Major > 6 || osVersion.Version.Minor >= 1)
                    {
                        resp = "11";
                    }
                    else
                    {
                        resp = "10";
                    }
                }
            }
            catch { }
            
            return resp;
        }

        /// <summary>
        /// The six scores are parsed to doubles only to test whether any of them is above zero; the
        /// dictionary stores the raw WMI strings. A value that fails to parse throws, and the catch
        /// passes it to ErrorHandler, leaving any keys written up to that point.
        /// </summary>
        private static void GetInformationWindowsExperienceIndex(Dictionary<string,string> properties)
        {
            try
            {
                string query = "SELECT * FROM Win32_WinSAT";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);


                double[] values = new double[6];
                ManagementObjectCollection collection = searcher.Get();
                foreach( ManagementObject objeto in collection )
                {
                    values[0] = Convert.ToDouble(Util.GetValue(objeto["WinSPRLevel"]));
                    values[1] = Convert.ToDouble(Util.GetValue(objeto["CPUScore"]));
                    values[2] = Convert.ToDouble(Util.GetValue(objeto["MemoryScore"]));
                    values[3] = Convert.ToDouble(Util.GetValue(objeto["GraphicsScore"]));
                    values[4] = Convert.ToDouble(Util.GetValue(objeto["D3DScore"]));
                    values[5] = Convert.ToDouble(Util.GetValue(objeto["DiskScore"]));

                    // If every score is 0, no score keys are written. If WMI returns more than one
                    // row, a later row with scores overwrites the keys from an earlier one.
                    if( values.Any( x => x > 0 ) )
                    {
                        properties["BaseScore"] = Util.GetValue(objeto["WinSPRLevel"]);
                        properties["ProcessorSubscore"] = Util.GetValue(objeto["CPUScore"]);
                        properties["MemoryRAMSubscore"] = Util.GetValue(objeto["MemoryScore"]);
                        properties["GraphicsAeroSubscore"] = Util.GetValue(objeto["GraphicsScore"]);
                        properties["GamingGraphicsSubscore"] = Util.GetValue(objeto["D3DScore"]);
                        properties["PrimaryDiskSubscore"] = Util.GetValue(objeto["DiskScore"]);
                        properties["AssessmentState"] = ((EAssessmentState)Util.GetValueInt(objeto["WinSATAssessmentState"])).ToString().Replace("_"," ");
                        properties["AssessmentDate"] = GetAssessmentDate();
                    }
                }
                collection.Dispose();
                searcher.Dispose();
            }
            catch (Exception exception)
            {
                ErrorHandler.getInstance().Handle(exception);
            }
            
        }

        private static string GetAssessmentDate()
        {
            // Uses the last write time of the WinSAT DataStore directory as the assessment date
            // and formats it with the en-US culture so the output does not depend on the machine's
            // locale.
            DirectoryInfo dir = new DirectoryInfo(@"C:\Windows\Performance\WinSAT\DataStore");
            return dir.LastWriteTime.ToString("MM/dd/yyyy HH:mm", new CultureInfo("en-US"));
        }

        /// <summary>
        /// Maps AUOptions so that 1, 2 or 3 give "False" and 4 gives "True". Any other value leaves
        /// an empty string, and a missing key or value gives "False".
        /// </summary>
        private static string GetAutomaticUpdate()
        {
            string value = string.Empty;
            string key = @"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\";
            using (RegistryKey rkEntry = WindowsRegistry.RegistryClass.GetRegistry(key))
            {
                if (rkEntry != null && rkEntry.GetValue("AUOptions") != null)
                {
                    switch (rkEntry.GetValue("AUOptions").ToString())
                    {
                        case "1":
                        case "2":
                        case "3":
                            value = @"False";
                            break;

                        case "4":
                            value = @"True";
                            break;
                    }
                }
                else
                {
                    value = @"False";
                }
            }
            return value;
        }

        private static string GetLastCheckUpdate()
        {
            string path = "Microsoft-Windows-WindowsUpdateClient/Operational";
            // Both {0} placeholders are filled with the log path by string.Format. The &gt; escape
            // keeps the XPath valid inside the XML query, and timediff(@SystemTime) >= 0 together
            // with EventID 40 selects every past event with that ID.
            string query = @"<QueryList>" +
              @"  <Query Id=""0"" Path=""{0}"">" +
              @"    <Select Path=""{0}"">" +
              @"        *[System[ " +
              @"         TimeCreated[timediff(@SystemTime) &gt;= 0] and EventID=40]]" +
              @"    </Select>" +
              @"  </Query>" +
              @"</QueryList>";

            DateTime resp = DateTime.MinValue;
            using (EventLogReader reader = new EventLogData().GetEventReader(path, string.Format( query, path )))
            {
                EventRecord record = reader.ReadEvent();
                // Reads records until ReadEvent returns null and keeps the TimeCreated of the last
                // record read, not the earliest one.
                while (record != null)
                {
                    resp = Convert.ToDateTime(record.TimeCreated.ToString());
                    record = reader.ReadEvent();
                }
            }

            // If the log has no matching event, the result is DateTime.MinValue formatted in the
            // same en-US pattern.
            return resp.ToString("MM/dd/yyyy HH:mm:ss", new CultureInfo("en-US"));
        }
    }
}
