using System.Collections.Generic;
using System.Management;

namespace Data
{
    /// <summary>
    /// WMI reads shared by the data classes. A class or property the machine does not expose
    /// reads as no rows or an empty string, so one missing piece does not hide the others.
    /// </summary>
    internal static class WmiQuery
    {
        internal const string CIMV2 = "root\\CIMV2";

        internal static List<ManagementBaseObject> Select(string query)
        {
            List<ManagementBaseObject> rows = new List<ManagementBaseObject>();
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(CIMV2, query);
                foreach (ManagementBaseObject mo in searcher.Get())
                {
                    rows.Add(mo);
                }
            }
            catch (ManagementException e)
            {
                Logger.getInstance().error("WMI query failed:", query, e);
            }
            return rows;
        }

        internal static string Value(ManagementBaseObject mo, string property)
        {
            try
            {
                return Util.GetValue(mo[property]);
            }
            catch (ManagementException)
            {
                return "";
            }
        }

        internal static object Raw(ManagementBaseObject mo, string property)
        {
            try
            {
                return mo[property];
            }
            catch (ManagementException)
            {
                return null;
            }
        }
    }
}
