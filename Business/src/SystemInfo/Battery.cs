using System;
using System.IO;
using System.Collections.Generic;
using System.Management;
namespace Business.SystemInfo
{

    /// <summary>
    /// Classe BatteryBusiness
    /// </summary>
    public class Battery
    {
        /// <summary>
        /// Builds one entry per battery reported by the helper. When the first entry says the
        /// battery software is not installed, a single placeholder entry with empty fields is
        /// returned instead, so the screen still gets one row.
        /// </summary>
        public static List<Dictionary<String, String>> GetBattery()
        {
            List<Dictionary<String, String>> arrayBattery = new List<Dictionary<string, string>>();

            List<Dictionary<String, String>> getBatteryData = GetBatteryData();
            // Indexes entry 0 directly, so an empty result from GetBatteryData would throw here;
            // the error path adds one entry, with an "ERRO" key and no "BatterySoftwareInstaled"
            // key, which is returned as the row.
            if (getBatteryData[0].ContainsKey("ERRO"))
            {
                return getBatteryData;
            }
            if (StringUtil.Equals(getBatteryData[0]["BatterySoftwareInstaled"], "false"))
            {
                Dictionary<String, String> dicBattery = new Dictionary<String, String>();
                dicBattery["Name"] = "";
                dicBattery["Type"] = "";
                dicBattery["BarCodingNumber"] = "";
                dicBattery["SerialNumber"] = "";
                dicBattery["DIV"] = "DIV";
                arrayBattery.Add(dicBattery);
            }
            else
            {
                foreach (Dictionary<String, String> item in getBatteryData)
                {
                    // Entries without a device name are skipped, so the result can be empty even
                    // when the software is installed.
                    if (item["DeviceName"] != "")
                    {
                        Dictionary<String, String> dicBattery = new Dictionary<String, String>();
                        dicBattery["Name"] = item["DeviceName"];
                        dicBattery["Type"] = item["BatteryNo"];
                        dicBattery["BarCodingNumber"] = item["BarCodingNumber"];
                        // SerialNumber is filled from the same source key as BarCodingNumber.
                        dicBattery["SerialNumber"] = item["BarCodingNumber"];
                        dicBattery["DIV"] = "DIV";
                        arrayBattery.Add(dicBattery);
                    }

                }
            }

            return arrayBattery;
        }

        /// <summary>
        /// Parses the helper output as "key:::Base64(value)" lines, where a "DIV" key closes the
        /// current entry. Any exception yields a list holding one entry with an "ERRO" key instead.
        /// </summary>
        public static List<Dictionary<String, String>> GetBatteryData()
        {
            List<Dictionary<String, String>> brufferListBatteryData = new List<Dictionary<string, string>>();
            Dictionary<String, String> brufferBatteryData = new Dictionary<String, String>();
            try
            {



                string strBatteryData = RunCmd32("GetBatteryData32");



                char[] cr = new char[] { '\n', '\r' };
                char[] div = new char[] { ':' };
                // Splitting on both CR and LF leaves an empty string between the two characters of
                // each CRLF pair; those blank parts are skipped by the length check below.
                string[] lstAuxBatteryData = strBatteryData.Split(cr);

                string[] arrayLine;

                bool hasSaveData = false;

                hasSaveData = true;

                for (int index = 0; index < lstAuxBatteryData.Length; index++)
                {
                    // Splits at the first colon only; the other two colons of the ":::" separator
                    // are removed below, leaving the Base64 text, which has no colons.
                    arrayLine = lstAuxBatteryData[index].Split(div, 2);
                    if (StringUtil.Equals(arrayLine[0], "DIV"))
                    {
                        brufferBatteryData.Add("DIV", "DIV");
                        brufferListBatteryData.Add(brufferBatteryData);
                        brufferBatteryData = new Dictionary<String, String>();
                    }
                    else if (hasSaveData && arrayLine.Length > 1 && arrayLine[0].Replace("\r", "").Length > 0)
                    {
                        // A non-empty line with no colon is skipped, and a key repeated within one
                        // entry keeps its last value.
                        brufferBatteryData[arrayLine[0]] = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((arrayLine[1].Replace("\r", "")).Replace(":", "") ?? ""));
                    }

                    if (lstAuxBatteryData[index].IndexOf("GetBatteryData32") >= 0)
                    {
                        hasSaveData = true;
                    }
                }

                BatteryMonitorBusiness.WorkarroundPathSoftware(brufferListBatteryData);

                return brufferListBatteryData;
            }
            catch (Exception ex)
            {
                brufferBatteryData.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                brufferListBatteryData.Add(brufferBatteryData);
                return brufferListBatteryData;
            }

        }



        /// <summary>
        /// Runs the 32-bit helper with the method name as argument and returns everything it writes
        /// to standard output. Standard input is closed at once so the helper never waits on it.
        /// </summary>
        private static string RunCmd32(string strMethod)
        {
            string pResult = string.Empty;

            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(Path.Combine(Util.LSCAppPath, "LSCService32.exe"));
            psi.Arguments = "Namespace WMIController " + strMethod;
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;

            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                StreamWriter pStreamWriter = p.StandardInput;
                StreamReader pStreamReader = p.StandardOutput;

                pStreamWriter.Close();

                // Blocks until the helper closes its output, which normally means until it exits.
                pResult = pStreamReader.ReadToEnd();
            }

            return pResult;

        }


    }
}
