using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;

namespace Business.SystemInfo
{
    /// <summary>
    /// Lists the web browsers registered with Windows under the StartMenuInternet keys.
    /// </summary>
    public class WebBrowsers
    {
        /// <summary>
        /// Reads the 64-bit key, then the 32-bit one; a browser registered in both views is listed
        /// once, by its key name.
        /// </summary>
        public static List<Dictionary<string, string>> GetWebBrowsers()
        {
            List<Dictionary<string, string>> listBrowsers = new List<Dictionary<string, string>>();

            //HKEY_LOCAL_MACHINE\SOFTWARE\Clients\StartMenuInternet
            string key = @"SOFTWARE\Clients\StartMenuInternet";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
            {
                if (rk != null)
                {
                    PopulateListWithRegistry(rk, listBrowsers);
                }
            }

            //HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Clients\StartMenuInternet
            key = @"SOFTWARE\Wow6432Node\Clients\StartMenuInternet";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
            {
                if (rk != null)
                {
                    PopulateListWithRegistry(rk, listBrowsers);
                }
            }

            return listBrowsers;
        }

        /// <summary>
        /// Each subkey is one browser: its default value is the name and shell\open\command the
        /// command line, whose file gives the version. A missing file leaves the version empty.
        /// </summary>
        private static void PopulateListWithRegistry(RegistryKey rk, List<Dictionary<string, string>> listBrowsers)
        {
            foreach (string s in rk.GetSubKeyNames())
            {
                if (listBrowsers.Exists(b => StringUtil.Equals(b["Key"], s)))
                {
                    continue;
                }
                try
                {
                    using (RegistryKey browserKey = rk.OpenSubKey(s))
                    {
                        Dictionary<string, string> d = new Dictionary<string, string>();
                        string command = "";
                        using (RegistryKey commandKey = browserKey.OpenSubKey(@"shell\open\command"))
                        {
                            if (commandKey != null)
                            {
                                command = Util.GetValue(commandKey.GetValue(null));
                            }
                        }

                        // The command is trimmed to the quoted or unquoted executable path. For
                        // example, "C:\b\browser.exe" --new gives C:\b\browser.exe.
                        string file = command.Trim();
                        if (file.StartsWith("\""))
                        {
                            file = file.Substring(1);
                            if (file.IndexOf("\"") >= 0) file = file.Substring(0, file.IndexOf("\""));
                        }
                        else if (file.ToLower().IndexOf(".exe") > 0)
                        {
                            file = file.Substring(0, file.ToLower().IndexOf(".exe") + 4);
                        }

                        string version = "";
                        if (file.Length > 0 && System.IO.File.Exists(file))
                        {
                            version = Util.GetValue(FileVersionInfo.GetVersionInfo(file).ProductVersion);
                        }

                        string name = Util.GetValue(browserKey.GetValue(null));
                        d["Key"] = s;
                        d["Name"] = String.IsNullOrEmpty(name) ? s : name;
                        d["Version"] = version;
                        d["Command"] = command;
                        d["DIV"] = "DIV";
                        listBrowsers.Add(d);
                    }
                }
                catch (Exception e)
                {
                    ErrorHandler.getInstance().Handle(e);
                }
            }
        }
    }
}
