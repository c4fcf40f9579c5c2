/*
 * Collects programs set to start with Windows from four registry Run keys (machine-wide and
 * per-user, each in native and Wow6432Node form) and from shortcuts in the user and common Startup
 * folders. Each entry becomes a dictionary with Name, Caption, Command, Description and DIV keys.
 * On systems where MachineMonitorBusiness reports Windows 8, entries that the StartupApproved keys
 * mark as disabled are then removed by Name. The removal has to run last because it filters the
 * list that all the earlier steps built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using WindowsRegistry;
using System.Diagnostics;
using System.IO;
using Data;

namespace Business.SystemInfo
{
    public class StartupPrograms
    {
        public static List<Dictionary<string, string>> GetStartupProgramsFromRegistry()
        {
            List<Dictionary<string, string>> listSoftwares = new List<Dictionary<string, string>>();

            //HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Run
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            
            // OpenSubKey returns null when the key does not exist, so each source is checked and
            // skipped quietly rather than treated as an error.
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
            {
                if (rk != null)
                {
                    PopulateListWithRegistry(rk, listSoftwares);
                }
            }
            
            //HKEY_LOCAL_MACHINE\Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run
            key = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
            {
                if (rk != null)
                {
                    PopulateListWithRegistry(rk, listSoftwares);
                }
            }
            
            // Per-user keys are opened under HKEY_USERS with the returned string as the first
            // subkey. When it is null or empty, both per-user Run keys are skipped.
            string currentUser = Util.GetCurrentUserSIDAsService();
            if (!String.IsNullOrEmpty(currentUser))
            {
                //HKEY_USERS\[USER_SID]\Software\Microsoft\Windows\CurrentVersion\Run
                //HKEY_USERS\[USER_SID]\Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run
                key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                using (RegistryKey rk = Registry.Users.OpenSubKey(currentUser + "\\" + key))
                {
                    if (rk != null)
                    {
                        PopulateListWithRegistry(rk, listSoftwares);
                    }
                }
                key = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";
                using (RegistryKey rk = Registry.Users.OpenSubKey(currentUser + "\\" + key))
                {
                    if (rk != null)
                    {
                        PopulateListWithRegistry(rk, listSoftwares);
                    }
                }
            }

            PopulateListWithFiles(listSoftwares);

            // StartupApproved filtering runs only when IsWin8 is true; otherwise every collected
            // entry is returned, including ones marked disabled.
            bool isWin8 = new MachineMonitorBusiness(new DataFactory()).IsWin8();
            if (isWin8)
            {
                //remove disabled items
                String[] startupPaths = {@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run",
                                     @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run32",
                                     @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\StartupFolder"};
                foreach (String startupPath in startupPaths)
                {
                    RemoveDisabledStartupPrograms(listSoftwares, startupPath);
                }
            }

            return listSoftwares;
        }

        /// <summary>
        /// Checks the given StartupApproved path in the machine hive and again in the user's hive,
        /// so an item disabled in either one is removed. A missing key reaches the overload as
        /// null, and the overload handles that.
        /// </summary>
        private static void RemoveDisabledStartupPrograms(List<Dictionary<string, string>> objectList, String softwareKey)
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(softwareKey))
            {
                RemoveDisabledStartupPrograms(objectList, rk);
            }

            String currentUser = Util.GetCurrentUserSIDAsService();
            if (!String.IsNullOrEmpty(currentUser))
            {
                using (RegistryKey rk = Registry.Users.OpenSubKey(currentUser + "\\" + softwareKey))
                {
                    RemoveDisabledStartupPrograms(objectList, rk);
                }
            }
        }

        /// <summary>
        /// Reads every value under the key as a byte array and treats a first byte of 3 as
        /// disabled, removing all list entries whose Name matches the value name. A value that is
        /// not binary or is empty throws; ErrorHandler handles it and the loop moves on to the next
        /// value.
        /// </summary>
        private static void RemoveDisabledStartupPrograms(List<Dictionary<string, string>> objectList, RegistryKey rk)
        {
            if (rk != null)
            {
                foreach (String skName in rk.GetValueNames())
                {
                    if (!String.IsNullOrEmpty(skName))
                    {
                        try
                        {
                            Byte[] value = (Byte[])rk.GetValue(skName);
                            if (value[0] == 3)//disabled
                            {
                                //remove all items disabled from list
                                String infoNameKey;
                                // Uses TryGetValue so entries without a Name key are kept instead
                                // of throwing.
                                objectList.RemoveAll(x => x.TryGetValue("Name", out infoNameKey) && StringUtil.Equals(infoNameKey, skName));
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

        /// <summary>
        /// Adds one entry per named value. It extracts an executable path from the command text
        /// only to look up a product name for Caption, while Command always keeps the raw value. A
        /// value whose parsing throws, such as an empty string, is passed to ErrorHandler and adds
        /// no entry.
        /// </summary>
        private static void PopulateListWithRegistry(RegistryKey rk, List<Dictionary<string, string>> listSoftwares)
        {
            foreach (string s in rk.GetValueNames())
            {
                if (!String.IsNullOrEmpty(s))
                {
Dictionary<string, string> d = new Dictionary<string, string>();
                    object value = rk.GetValue(s);
                    try
                    {
                        string file = value.ToString();
                        int pos = 0;
                        // Tries drive letters A to Z and keeps the position of the last letter in
                        // that order that appears after index 0. A match at index 0 is not
                        // counted, which leaves pos at 0 and has the same effect.
                        for (int a = (int)'A'; a <= 90; a++)
                        {
                            if (file.IndexOf(((char)a) + @":\") > 0)
                            {
                                pos = file.IndexOf(((char)a) + @":\");
                            }
                        }
                        file = file.Substring(pos);

                        // Trims quotes and cuts the string after the first .dll and then after the
                        // first .exe. For example, "C:\App\run.exe" /min becomes C:\App\run.exe,
                        // and C:\Tools\run.exe -silent becomes C:\Tools\run.exe.
                        if (file.Substring(file.Length - 1) == @"""") file = file.Substring(0, file.Length - 1);
                        if (file.Substring(0, 1) == @"""") file = file.Substring(1);
                        if (file.IndexOf(@"""") > 0) file = file.Substring(0, file.IndexOf(@""""));
                        if (file.ToLower().IndexOf(@".dll") > 0) file = file.Substring(0, file.ToLower().IndexOf(@".dll") + 4);
                        if (file.ToLower().IndexOf(@".exe") > 0) file = file.Substring(0, file.ToLower().IndexOf(@".exe") + 4); ;

                        FileVersionInfo myFileVersionInfo = null;                        
                        // Version info is read only when the extracted path exists as a file.
                        // Otherwise Caption falls back to the value name.
                        if (System.IO.File.Exists(file))
                        {
                            myFileVersionInfo = FileVersionInfo.GetVersionInfo(file);
                        }

                        d.Add("Name", s);
                        if (myFileVersionInfo != null && !String.IsNullOrEmpty(myFileVersionInfo.ProductName))
                        {
                            d.Add("Caption", myFileVersionInfo.ProductName);
                        }
                        else
                        {
                            d.Add("Caption", s);
                        }
                        
                        d.Add("Command", value.ToString());
                        d.Add("Description", s);
                        d.Add("DIV", "DIV");
                        listSoftwares.Add(d);
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.getInstance().Handle(e);
                    }
                }
            }
        }

        /// <summary>
        /// Scans two folders for shortcuts: the user's Startup folder, and a common one built by
        /// appending the part of that path from \Microsoft onward to CommonApplicationData.
        /// </summary>
        private static void PopulateListWithFiles(List<Dictionary<string, string>> listSoftwares)
        {
            String[] startupPaths = { System.Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                                     "" };
            
            // For example, a Startup path ending in \Roaming\Microsoft\Windows\Start
            // Menu\Programs\Startup keeps \Microsoft\Windows\Start Menu\Programs\Startup, and that
            // part is appended to the common data folder. If \Microsoft is not found, the second
            // entry stays empty and is skipped.
            int startupIndex = startupPaths[0].IndexOf(@"\Microsoft", StringComparison.InvariantCultureIgnoreCase);
            if (startupIndex >= 0)
            {
                String privatePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + startupPaths[0].Substring(startupIndex);
                startupPaths[1] = privatePath;
            }

            foreach (String startupPath in startupPaths)
            {
                if (!String.IsNullOrEmpty(startupPath))
                {
                    // The try wraps the whole folder, so one failure, such as a missing folder or
                    // a shortcut that cannot be read, stops the rest of that folder but not the
                    // other one.
                    try
                    {
                        //get all files
                        string[] files = Directory.GetFiles(startupPath);

                        //get all files with extension lnk
                        foreach (String lnk in files)
                        {
                            string extension = Path.GetExtension(lnk);
                            // Compares extensions ordinally, so only a lowercase .lnk is taken.
                            if (extension == ".lnk")
                            {
                                Dictionary<string, string> d = new Dictionary<string, string>();

                                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
                                // CreateShortcut on an existing .lnk path loads that shortcut,
                                // which lets TargetPath be read as the command. Name, Caption and
                                // Description all use the file name without its extension.
                                IWshRuntimeLibrary.IWshShortcut sh = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(lnk);

                                String fileName = Path.GetFileNameWithoutExtension(lnk);
                                d.Add("Name", fileName);
                                d.Add("Command", sh.TargetPath);
                                d.Add("Caption", fileName);
                                d.Add("Description", fileName);
                                d.Add("DIV", "DIV");
                                listSoftwares.Add(d);
                            }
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
}
