/*
 * Collects every monitor listed by WmiMonitorID and returns one string dictionary per monitor,
 * built by reflection from its public properties and closed by a "DIV" entry. For each monitor the
 * WMI instance name is cut to a PnP device id. That id keys the description lookup in
 * Win32_PnPEntity, the EDID bytes in the registry, and the resolution in Win32_DesktopMonitor,
 * which is combined with colour depth and refresh rate from Win32_DisplayConfiguration. The signal
 * type is read from WmiMonitorBasicDisplayParams by the full instance name. The name is kept in a
 * static property that each constructor overwrites, so a display's lookups must run right after
 * its own construction, as the loop does.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using Microsoft.Win32;

namespace Business.SystemInfo
{
    /// <summary>
    /// Classe DisplayBusiness
    /// </summary>
    public class Display
    {
        private const String DISPLAY_PATH = @"SYSTEM\CurrentControlSet\Enum\";
        private const String DEVICE_MANAGER_PATH = @"\Device Parameters\";

        public String Name { get; set; }
        public String Mode { get; set; }
        public String PreferredMode { get; set; }
        public String ManufactureYear { get; set; }
        public String ManufactureWeek { get; set; }
        public String SignalType { get; set; }

        /// <summary>
        /// Static, so it is shared by all Display objects: Pnp and the GetSignalType call read
        /// whatever name the most recent constructor stored.
        /// </summary>
        private static String InstanceName { get; set; }
        private String Pnp
        {
            // Drops the last two characters, so an instance name "A\B\C_0" gives "A\B\C". A name
            // shorter than two characters makes Substring throw.
            get { return InstanceName == null ? "" : InstanceName.Substring(0, InstanceName.Length - 2); } // Cut string "_0"
        }
        /// <summary>
        /// Private, so ToDictionary, which reads only public properties, leaves the EDID bytes out
        /// of the result.
        /// </summary>
        private Byte[] Edid { get; set; }

        public Display(String instanceName)
        {
            InstanceName = instanceName;
        }

        /// <summary>
        /// Retorna a monitor interna informações do
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<String, String>> GetDisplay()
        {
            List<Display> listDisplay = new List<Display>();
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM WmiMonitorID");
                foreach (ManagementObject wmiObject in searcher.Get())
                {
                    Display display = new Display(wmiObject["InstanceName"].ToString());
                    display.Name = GetMonitorName(display.Pnp);
                    display.ManufactureYear = wmiObject["YearOfManufacture"].ToString();
                    display.ManufactureWeek = wmiObject["WeekOfManufacture"].ToString();
                    display.Edid = GetEdid(display.Pnp);
                    // Passes the static InstanceName, which at this point holds the name this
                    // display's constructor just stored.
                    display.SignalType = GetSignalType(InstanceName);
                    display.Mode = GetScreenResolution(display.Pnp, true);
                    display.PreferredMode = GetScreenResolution(display.Pnp, false);
                    listDisplay.Add(display);
                }
                searcher.Dispose();
            }
            catch(Exception ex)
            {
                // Any failure ends the scan of the remaining monitors; those already added are
                // still converted and returned.
                Logger.getInstance().error(new object[] { "An error occured when listing monitors: " + ex.Message });
            }
            return ToDictionary(listDisplay);
        }

        public static String GetScreenResolution(string pnPID, Boolean hasBitPerPel)
        {
            string resolution = String.Empty;

            try
            {
                // If Win32_DisplayConfiguration returns no row, this dictionary lacks both keys
                // and the lookup below throws. The catch then leaves only the "width x height"
                // text already built.
                Dictionary<String, String> dic = GetScreenFrequency();
                // Backslashes are doubled because a WQL string literal treats a backslash as an
                // escape character.
                string wql = "SELECT ScreenHeight, ScreenWidth FROM Win32_DesktopMonitor WHERE PNPDeviceID = " + "\"" + pnPID.Replace(@"\", @"\\") + "\"";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", wql);
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject wmiObject in collection)
                {
                    resolution = wmiObject["ScreenWidth"].ToString() + " x " + wmiObject["ScreenHeight"].ToString();
                    // Width 1920, height 1080, 32 bits per pixel and 60 Hz give "1920 x 1080
                    // (32-bit) (60Hz)", or "1920 x 1080 (60Hz)" when hasBitPerPel is false. With
                    // several matching monitors the last row wins.
                    resolution = resolution + (hasBitPerPel ? dic["BitsPerPel"] : "") + dic["DisplayFrequency"];
                }
                collection.Dispose();
                searcher.Dispose();
            }
            catch (Exception)
            {
            }

            // Any error is swallowed, so the caller gets whatever text was built so far, possibly
            // "".
            return resolution;
        }

        public static Dictionary<String, String> GetScreenFrequency()
        {
            Dictionary<String, String> dic = new Dictionary<String, String>();

            String requestWMI = "SELECT * FROM Win32_DisplayConfiguration ";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", requestWMI);
            ManagementObjectCollection collection = searcher.Get();

            foreach (ManagementObject info in collection)
            {
                // Each configuration row overwrites both entries, so the last row returned wins.
                // The values carry a leading space and parentheses so they can be appended
                // directly to the resolution text.
                dic["BitsPerPel"] = " (" + Util.GetValue(info["BitsPerPel"]) + "-bit)";
                dic["DisplayFrequency"] = " (" + Util.GetValue(info["DisplayFrequency"]) + "Hz)";
            }
            collection.Dispose();
            searcher.Dispose();

            return dic;
        }

        public static string GetMonitorName(string deviceId)
        {
            string monitorName = "";
            // An empty id returns "" without running a query.
            if (String.IsNullOrEmpty(deviceId)) return monitorName;

            string wql = "SELECT Description FROM Win32_PnPEntity WHERE DeviceID = " + "\"" + deviceId.Replace(@"\", @"\\") + "\"";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", wql);
            ManagementObjectCollection collection = searcher.Get();

            foreach (ManagementObject wmiObject in collection)
            {
                // The last matching entity's description wins, and no match leaves "".
                monitorName = wmiObject["Description"].ToString();
            }
            collection.Dispose();
            searcher.Dispose();
            return monitorName;
        }

        public static string GetSignalType(string instanceName)
        {
            // Analog is the result when the name is empty or no row matches.
            String signalType = "Analog";
            if (String.IsNullOrEmpty(instanceName)) return signalType;

            string wql = "SELECT VideoInputType FROM WmiMonitorBasicDisplayParams WHERE InstanceName = " + "\"" + instanceName.Replace(@"\", @"\\") + "\"";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", wql);
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject wmiObject in collection)
            {
                // Only a VideoInputType of "1" counts as Digital; any other value gives Analog.
                signalType = Util.GetValue(wmiObject["VideoInputType"]).Equals("1") ? "Digital" : "Analog";
            }
            collection.Dispose();
            searcher.Dispose();
            return signalType;
        }

        private static byte[] GetEdid(string pnp)
        {
            Byte[] edid = null;

            if (!String.IsNullOrEmpty(pnp))
            {
                // Opens HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\<pnp>\Device Parameters\
                // read-only. A missing key gives null, and the method then returns null.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DISPLAY_PATH + pnp + DEVICE_MANAGER_PATH, false))
                {
                    // GetValueKind throws when the key has no "edid" value, so that value is looked
                    // for first; a monitor without one has no EDID.
                    if (key != null && key.GetValue("edid") != null && key.GetValueKind("edid") == RegistryValueKind.Binary)
                    {
                        edid = (Byte[])key.GetValue("edid");
                    }
                }
            }
            return edid;
        }

        /// <summary>
        /// Converte uma lista de monitores para uma lista de dicionários
        /// com as propriedades públicas de cada monitor.
        /// </summary>
        /// <param name="objList">Lista a converter</param>
        /// <returns></returns>
        private static List<Dictionary<String, String>> ToDictionary(List<Display> objList)
        {
            List<Dictionary<String, String>> result = new List<Dictionary<String, String>>();
            foreach (Display objEntity in objList)
            {
                Dictionary<String, String> properties = new Dictionary<String, String>();
                // GetProperties returns only public instance properties, so each dictionary holds
                // Name, Mode, PreferredMode, ManufactureYear, ManufactureWeek and SignalType. The
                // private Pnp and Edid and the static InstanceName are left out, and null values
                // become "".
                foreach (PropertyInfo property in objEntity.GetType().GetProperties())
                {
                    Object value = property.GetValue(objEntity, null);
                    properties.Add(property.Name, value != null ? value.ToString() : "");
                }
                // Added after the properties, so it ends each monitor's entry.
                properties.Add("DIV", "DIV");
                result.Add(properties);
            }
            return result;
        }
    }

}
