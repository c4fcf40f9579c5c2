/*
 * Reads shares from WMI and reports them, removes a share by name, and opens a printer's
 * properties dialog. Each public method returns a list of string dictionaries, one per row, and
 * each row ends with a "DIV" entry set to "DIV". The two listing methods run the same Win32_Share
 * query and differ only in the Type filter. RemoveShare builds a WMI object path from the given
 * name and invokes Delete on it. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using Aspect;

namespace Business
{
    /// <summary>
    /// PrinterFolderShared Business
    /// </summary>
    [LogAspect]
    public static class PrinterFolderSharedBusiness
    {
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out System.IntPtr hPrinter, int pDefault);

        /// <summary>
        /// Report Available printers
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetPrintersShared()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            // One dictionary holds one share. It is replaced after each row is added, because the
            // list keeps the reference and Add would throw on a repeated "Name" key.
            Dictionary<string, string> result = new Dictionary<string, string>();

            StringBuilder query = new StringBuilder();
            // Type 1 selects print queue shares in Win32_Share. With no matching shares the method
            // returns an empty list.
            query.Append("SELECT * FROM Win32_Share WHERE Type = 1");

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query.ToString());

            using (searcher)
            using (ManagementObjectCollection shares = searcher.Get())
            foreach (var pt in shares)
            using (pt)
            {
                result.Add("Name", Util.GetValue(pt["Name"]));
                result.Add("Path", Util.GetValue(pt["Path"]));
                result.Add("Description", Util.GetValue(pt["Description"]));
                result.Add("DIV", "DIV");

                results.Add(result);
                result = new Dictionary<string, string>();
            }

            return results;
        }

        /// <summary>
        /// Report Folders Shared
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetFoldersShared()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();


            StringBuilder query = new StringBuilder();
            // Type 0 selects disk shares, and the Print$ share is excluded by name.
            query.Append("SELECT * FROM Win32_Share WHERE Type = 0 and Name <> 'Print$'");


            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query.ToString());

            using (searcher)
            using (ManagementObjectCollection shares = searcher.Get())
            foreach (var pt in shares)
            using (pt)
            {
                result.Add("Name", Util.GetValue(pt["Name"]));
                result.Add("Path", Util.GetValue(pt["Path"]));
                result.Add("Description", Util.GetValue(pt["Description"]));
                result.Add("DIV", "DIV");

                results.Add(result);
                result = new Dictionary<string, string>();
            }

            return results;
        }

        /// <summary>
        /// Remove share defined by name
        /// </summary>
        /// <param name="ShareName"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> RemoveShare(string ShareName)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Cuts the name to at most 76 characters, then escapes backslashes and double quotes
            // so the name can sit inside the quoted key of the object path. For example, a"b
            // becomes a\"b and the path reads Win32_Share.Name="a\"b". A null name throws here.
            ShareName = ShareName.Length > 76 ? ShareName.Substring(0, 76) : ShareName;
            ShareName = ShareName.Replace("\\", "\\\\").Replace("\"", "\\\"");
            string RetValue;
            using (ManagementObject ManagementInstance = new ManagementObject("root\\CIMV2", "Win32_Share.Name=\"" + ShareName + "\"", null))
            using (ManagementBaseObject OutParams = ManagementInstance.InvokeMethod("Delete", null, null))
                RetValue = Util.GetValue(OutParams["ReturnValue"]);
            result.Add("ReturnValue", RetValue);
            result.Add("DIV", "DIV");

            results.Add(result);

            return results;

        }

        /// <summary>
        /// Open local printer properties
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<string, string>> PropertiesPrint(string ShareName)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "rundll32.exe";
                // Double quotes are stripped from the name so it stays inside its quoted /n
                // argument. A null name gives an empty argument.
                p.StartInfo.Arguments = "PRINTUI.DLL,PrintUIEntry /p /n\"" + (ShareName ?? string.Empty).Replace("\"", string.Empty) + "\"";
                p.Start();
                // Disposing only releases the Process object. The started dialog keeps running,
                // and the method does not wait for it.
                p.Dispose();

                // "true" means only that the process started, not that the dialog found the
                // printer.
                result.Add("ReturnValue", "true");
                result.Add("DIV", "DIV");

                results.Add(result);

                return results;
            }
            catch
            {
                // Any exception while starting the process is reported as "false" in a row of the
                // same shape.
                result.Add("ReturnValue", "false");
                result.Add("DIV", "DIV");

                results.Add(result);

                return results;
            }
        }


        [StructLayout(LayoutKind.Sequential)]
        private struct PRINTER_DEFAULTS
        {
            public System.IntPtr pDatatype;
            public System.IntPtr pDevMode;
            public int DesiredAccess;
        }
    }
}
