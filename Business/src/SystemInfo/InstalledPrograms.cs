/*
 * Lists installed programs by reading uninstall entries from the local registry through the WMI
 * StdRegProv class. GetInstalledPrograms creates one result list and one Hashtable of names
 * already kept. It passes both to GetInstalledSoftwareDetails, first for the Wow6432Node uninstall
 * key and then for the plain one, so a name kept from the first key is skipped in the second. For
 * each subkey the helper reads DisplayName and, for a new name, DisplayVersion, Publisher and
 * InstallDate. It keeps the entry only when name, version and publisher are all non-empty, and the
 * merged list is sorted by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace Business.SystemInfo {
    /// <summary>
    /// Class used to get installed program information
    /// </summary>
    public class InstalledPrograms {
        /// <summary>
        /// Get the current programs installed.
        /// </summary>
        /// <returns>list of installed programs ordered by name</returns>
        public static List<Dictionary<string, string>> GetInstalledPrograms()
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            // Keys are program names, set only when an entry is actually added; the same instance
            // must go to both calls for names to be de-duplicated across the two registry keys.
            Hashtable hash_Table_Programs = new Hashtable();
            //Read both the 32-bit and the 64-bit registry keys
            GetInstalledSoftwareDetails(hash_Table_Programs, result, @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            // The returned list is ignored because both calls add into result directly, and the
            // order of the calls decides which key supplies a program found under both.
            GetInstalledSoftwareDetails(hash_Table_Programs, result, @"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            // Every entry the helper adds has a Name key, so the lookup cannot miss; sorting uses
            // the default culture-aware string comparison.
            return result.OrderBy(x => x["Name"]).ToList(); 
        }

        /// <summary>
        /// Get information from any subkey of the node passed by parameter
        /// </summary>
        /// <param name="programs"></param>
        /// <param name="list"></param>
        /// <param name="keyPath"></param>
        private static List<Dictionary<string, string>> GetInstalledSoftwareDetails(Hashtable programs, List<Dictionary<string, string>> list, string keyPath)
        {
            Dictionary<string, string> properties;
            // Connects to the root\default namespace of this machine by name; Connect and the
            // EnumKey call below run outside the try, so a failure there propagates to
            // GetInstalledPrograms.
            ManagementScope scope = new ManagementScope("\\\\" + Environment.MachineName + "\\root\\default");
            scope.Connect();
            ManagementPath path = new ManagementPath("StdRegProv");
            ManagementClass registryProvider = new ManagementClass(scope, path, null);
            // EnumKey writes the subkey names into the third element of this array, which is read
            // after the call; the same root constant is passed again as hDefKey for every
            // GetStringValue call.
            object[] methodArgs = { (uint)(2147483650), keyPath, null };
            uint errorcode = (uint)registryProvider.InvokeMethod("EnumKey", methodArgs);
            try
            {
                //Validating call to function
                if (methodArgs[2] != null)
                {
                    // A result that is not a string array means there is nothing to read, and the
                    // list is returned unchanged; the finally block still disposes the provider.
                    string[] rs = methodArgs[2] as string[];
                    //Validating subkeys installed
                    if (rs == null)
                    {
                        return list;
                    }
                    // One parameter object serves every read: hDefKey is set once, while
                    // sSubKeyName and sValueName must both be rewritten before each call.
                    ManagementBaseObject inPutValues = registryProvider.GetMethodParameters("GetStringValue");
                    inPutValues["hDefKey"] = (uint)(2147483650);
                    string rValue = "";
                    ManagementBaseObject outMBO = null;

                    //Go through the list of installed applications
                    //getting information for the keys = displayName, displayVersion, publisher, installDate
                    foreach (string sKey in rs)
                    {
                        rValue = "DisplayName";
                        inPutValues["sSubKeyName"] = keyPath + "\\" + sKey;
                        inPutValues["sValueName"] = rValue;
                        // Each previous result is disposed before the variable is replaced, and
                        // the last one is disposed after the loop.
                        outMBO?.Dispose();
                        outMBO = registryProvider.InvokeMethod("GetStringValue", inPutValues, null);//Validating if is not null the execution
                        // A subkey whose DisplayName read fails or returns non-zero is skipped
                        // with no other values read.
                        if (outMBO != null && (uint)outMBO["ReturnValue"] == 0)
                        { //Getting data from method
                            properties = new Dictionary<string, string>();
                            try
                            { //Getting name
                                // If sValue is null, ToString throws and the name becomes empty,
                                // which the next check rejects.
                                properties["Name"] = outMBO["sValue"].ToString();
                            }
                            catch (Exception)
                            {
                                properties["Name"] = string.Empty;
                            }

                            //Adding properties to the list
                            //Validating to read one time the property
                            if (!String.IsNullOrEmpty(properties["Name"])
                           && !programs.ContainsKey(properties["Name"]))
                            {
                                // Reached only for a non-empty name not yet kept, so a name
                                // already kept, including one from the earlier registry key, costs
                                // no further reads.
                                rValue = "DisplayVersion";
                                inPutValues["sSubKeyName"] = keyPath + "\\" + sKey;
                                inPutValues["sValueName"] = rValue;
                                outMBO?.Dispose();
                                outMBO = registryProvider.InvokeMethod("GetStringValue", inPutValues, null);


                                //Getting Version
                                try
                                {
                                    // A non-zero return or any exception reading the value leaves
                                    // an empty version, which later drops the entry; Publisher
                                    // below follows the same rule.
                                    if ((uint)outMBO["ReturnValue"] == 0)
                                    {
                                        properties["Version"] = outMBO["sValue"].ToString();
                                    }
                                    else
                                    {
                                        properties["Version"] = "";
                                    }
                                }
                                catch (Exception)
                                {
                                    properties["Version"] = string.Empty;
                                }


                                //Getting publisher
                                rValue = "Publisher";
                                inPutValues["sSubKeyName"] = keyPath + "\\" + sKey;
                                inPutValues["sValueName"] = rValue;
                                outMBO?.Dispose();
                                outMBO = registryProvider.InvokeMethod("GetStringValue", inPutValues, null);
                                try
                                {
                                    if ((uint)outMBO["ReturnValue"] == 0)
                                    {
                                        properties["Manufacturer"] = outMBO["sValue"].ToString();
                                    }
                                    else
                                    {
                                        properties["Manufacturer"] = string.Empty;
                                    }
                                }
                                catch (Exception)
                                {
                                    properties["Manufacturer"] = string.Empty;
                                }

                                //Getting date Install
                                rValue = "InstallDate";
                                inPutValues["sSubKeyName"] = keyPath + "\\" + sKey;
                                inPutValues["sValueName"] = rValue;
                                outMBO?.Dispose();
                                outMBO = registryProvider.InvokeMethod("GetStringValue", inPutValues, null);
                                try
                                {
                                    if ((uint)outMBO["ReturnValue"] == 0)
                                    {
                                        properties["InstallDate"] = outMBO["sValue"].ToString();
                                    }
                                    else
                                    {
                                        // A missing date does not drop the entry; today's date in
                                        // the current culture's short format is stored instead, so
                                        // InstallDate holds either the registry's own string or
                                        // today's date.
                                        properties["InstallDate"] = System.DateTime.Now.ToShortDateString();
                                    }

                                }
                                catch (Exception)
                                {
                                    properties["InstallDate"] = System.DateTime.Now.ToShortDateString();
                                }

                                // Example: name X with version 1.0 and an empty publisher is
                                // dropped and X is not recorded, so a later subkey with the same
                                // name and a publisher can still be kept.
                                if ((!String.IsNullOrEmpty(properties["Name"]))
                                && (!String.IsNullOrEmpty(properties["Version"]))
                                && (!String.IsNullOrEmpty(properties["Manufacturer"])))
                                {
                                    // Every kept entry gets a DIV key holding DIV, as the
                                    // Keyboard, Motherboard and Mouse rows do.
                                    properties["DIV"] = "DIV";
                                    list.Add(properties);
                                    programs[properties["Name"]] = true;
                                }
                            }
                        }
                    }
                    outMBO?.Dispose();
                    inPutValues.Dispose();
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs on every exit from the try, including the early return; the empty catch
                // means a failure mid-loop returns the entries added so far.
                registryProvider.Dispose();
            }
            return list;
        }
    }
}
