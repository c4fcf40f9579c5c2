using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Paths of the install and its data folders, value, date and size conversions, process
/// launches and the install actions run by WMIController.Initialize.
/// </summary>
public static class Util
{
    /// <summary>
    /// Format of every date the program writes as text: month first and not ISO, so text order is
    /// not date order; seconds are kept.
    /// </summary>
    public const string DEFAULT_TIME_STAMP = "MM/dd/yyyy HH:mm:ss";

    private const string EVRITRA_FOLDER = "Evritra";
    private const string LSC_FOLDER = "LSC";
    private const string LDIAG_FOLDER = "ldiag";
    private const string SETTINGS_FILE = "settings.xml";
    private const string HWSCAN_LOG_FILE = "ldiag.log";
    private const string HWSCAN_ERROR_LOG_FILE = "ldiag_errors.log";
    private static readonly string[] CONF_HISTORY_FOLDERS = { "CriticalEvents", "HardwareChange", "StartupProgram", "InitialServices" };

    private static string appDataPath;

    /// <summary>
    /// Roaming application data of the calling user, without a trailing separator. Service sets it
    /// from the APPDATA= argument; otherwise the APPDATA variable, then the current user's folder.
    /// </summary>
    public static string AppDataPath
    {
        get
        {
            if (appDataPath == null)
            {
                string path = Environment.GetEnvironmentVariable("APPDATA");
                appDataPath = String.IsNullOrEmpty(path) ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) : path;
            }
            return appDataPath;
        }
        set
        {
            appDataPath = value;
        }
    }

    /// <summary>
    /// The install's App folder, where the executables, LSCController.dll and Util.dll are.
    /// </summary>
    public static string LSCAppPath
    {
        get
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }

    /// <summary>
    /// The install root, parent of the App folder (debug.xml, lscConfig.xml, LSCNotify.exe).
    /// </summary>
    public static string LSCRootPath
    {
        get
        {
            return Path.GetDirectoryName(LSCAppPath);
        }
    }

    /// <summary>
    /// The vendor folder in the machine's common application data.
    /// </summary>
    public static string ProgramDataEvritraPath
    {
        get
        {
            string programData = Environment.GetEnvironmentVariable("ProgramData");
            if (String.IsNullOrEmpty(programData))
            {
                programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            return Path.Combine(programData, EVRITRA_FOLDER);
        }
    }

    /// <summary>
    /// Per-machine data of the program (settings.xml, alerts, configuration history). It may not
    /// exist yet.
    /// </summary>
    public static string ProgramDataLSCPath
    {
        get
        {
            return Path.Combine(ProgramDataEvritraPath, LSC_FOLDER);
        }
    }

    /// <summary>
    /// Logs of the diagnostic CLI. Beside, not inside, ProgramDataLSCPath, so removing that folder
    /// keeps them.
    /// </summary>
    public static string ProgramDataLDiagPath
    {
        get
        {
            return Path.Combine(ProgramDataEvritraPath, LDIAG_FOLDER);
        }
    }

    #region Values

    /// <summary>
    /// null gives "", anything else its text.
    /// </summary>
    public static string GetValue(object value)
    {
        return value == null ? String.Empty : value.ToString();
    }

    public static int GetValueInt(object value)
    {
        return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    public static decimal GetValueDecimal(object value)
    {
        return value == null ? 0 : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Whole part of a numeric value; null gives 0.
    /// </summary>
    public static long GetValueFloat(object value)
    {
        return value == null ? 0 : (long)Convert.ToDecimal(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Bytes as text in binary multiples, e.g. 4294967296 gives "4 GB" and 1610612736 "1.5 GB";
    /// the same text on every culture.
    /// </summary>
    public static string ConvertBytesToAppropriateUnit(decimal bytes)
    {
        string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
        int unit = 0;
        while (Math.Abs(bytes) >= 1024 && unit < units.Length - 1)
        {
            bytes /= 1024;
            unit++;
        }
        return Math.Round(bytes, 2).ToString("0.##", CultureInfo.InvariantCulture) + " " + units[unit];
    }

    /// <summary>
    /// Same for a size kept as text; text that holds no number is returned as it is.
    /// </summary>
    public static string ConvertBytesToAppropriateUnit(string bytes)
    {
        decimal value;
        if (decimal.TryParse(bytes, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
        {
            return ConvertBytesToAppropriateUnit(value);
        }
        return bytes;
    }

    /// <summary>
    /// The date in DEFAULT_TIME_STAMP; null throws.
    /// </summary>
    public static string GetFormattedDate(DateTime? date)
    {
        return date.Value.ToString(DEFAULT_TIME_STAMP, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A stored date rewritten in DEFAULT_TIME_STAMP; text that is no date is returned as it is.
    /// </summary>
    public static string GetFormattedDate(string date)
    {
        DateTime? value = ConvertToDateDefaultCulture(date);
        return value.HasValue ? GetFormattedDate(value) : date;
    }

    /// <summary>
    /// Reads DEFAULT_TIME_STAMP or any invariant-culture date; null for empty or unparsable text,
    /// never throws.
    /// </summary>
    public static DateTime? ConvertToDateDefaultCulture(string date)
    {
        DateTime result;
        if (String.IsNullOrEmpty(date))
        {
            return null;
        }
        if (DateTime.TryParseExact(date, DEFAULT_TIME_STAMP, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ||
            DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
        {
            return result;
        }
        return null;
    }

    /// <summary>
    /// Base64 of the UTF-8 bytes; null gives "".
    /// </summary>
    public static string ConvertToBase64(string text)
    {
        return text == null ? String.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// One record per object, property name to text, each ending with the DIV key like the
    /// SystemInfo records.
    /// </summary>
    public static List<Dictionary<string, string>> ConvertToListDictionary<T>(IEnumerable<T> items)
    {
        List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
        PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
        foreach (T item in items)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (PropertyInfo p in properties)
            {
                dic[p.Name] = GetValue(p.GetValue(item, null));
            }
            dic["DIV"] = "DIV";
            list.Add(dic);
        }
        return list;
    }

    /// <summary>
    /// The candidate nearest to value; on a tie the first of them.
    /// </summary>
    public static int DefineCloserInteger(int value, List<int> candidates)
    {
        int closer = candidates[0];
        foreach (int candidate in candidates)
        {
            if (Math.Abs(candidate - value) < Math.Abs(closer - value))
            {
                closer = candidate;
            }
        }
        return closer;
    }

    #endregion

    #region System

    /// <summary>
    /// Signed-driver rows (DriverDate, DriverVersion, InfName, Manufacturer) of a PnP device.
    /// </summary>
    public static ManagementObjectCollection GetDriverInformationById(string deviceId)
    {
        string query = "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceID = '" + WqlString(deviceId) + "'";
        ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
        return searcher.Get();
    }

    /// <summary>
    /// The text of a WQL string literal: backslashes and single quotes are escaped.
    /// </summary>
    public static string WqlString(string value)
    {
        return value.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    /// <summary>
    /// SID of the user logged on at the console, also when running as a service; null when there
    /// is none or it cannot be resolved.
    /// </summary>
    public static string GetCurrentUserSIDAsService()
    {
        string sid = null;
        try
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT UserName FROM Win32_ComputerSystem");
            foreach (ManagementObject computer in searcher.Get())
            {
                string userName = GetValue(computer["UserName"]);
                if (!String.IsNullOrEmpty(userName))
                {
                    // DOMAIN\name: the account's SID is WMI's, as NTAccount.Translate does not run everywhere.
                    string[] account = userName.Split('\\');
                    string query = "SELECT SID FROM Win32_UserAccount WHERE Domain = '" + WqlString(account[0]) + "' AND Name = '" + WqlString(account[1]) + "'";
                    foreach (ManagementObject user in new ManagementObjectSearcher(@"root\CIMV2", query).Get())
                    {
                        sid = GetValue(user["SID"]);
                    }
                    break;
                }
            }
        }
        catch (Exception e)
        {
            ErrorHandler.getInstance().Handle(e);
        }
        return sid;
    }

    /// <summary>
    /// Name of the built-in Users group (S-1-5-32-545) in the system's language.
    /// </summary>
    public static string GetUsersGroupName()
    {
        return new SecurityIdentifier("S-1-5-32-545").Translate(typeof(NTAccount)).Value;
    }

    public static bool IsUserAdministrator()
    {
        return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// With UAC the token of a non-elevated process holds the Administrators group only as
    /// deny-only, so the role check is true only when elevated.
    /// </summary>
    public static bool RunningAsAdministrator()
    {
        return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Windows 10 and later report version 10 in WMI (Environment.OSVersion does not without a
    /// manifest).
    /// </summary>
    public static bool IsWindows10()
    {
        ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Version FROM Win32_OperatingSystem");
        foreach (ManagementObject os in searcher.Get())
        {
            if (GetValue(os["Version"]).StartsWith("10.", StringComparison.Ordinal))
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Processes

    /// <summary>
    /// Starts an elevated copy of exePath with the same arguments and does not wait for it.
    /// </summary>
    public static void RunAsAdministrator(string exePath, string[] args)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo();
        startInfo.FileName = exePath;
        startInfo.Arguments = String.Join(" ", args.Select(QuoteArgument));
        startInfo.Verb = "runas";
        startInfo.UseShellExecute = true;
        // The runas verb is the Windows shell's elevation prompt; other hosts have no such verb
        // and elevate through their own runas program, given the program and its arguments.
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
            startInfo.Arguments = QuoteArgument(exePath) + " " + startInfo.Arguments;
            startInfo.FileName = "runas";
        }
        Process.Start(startInfo);
    }

    /// <summary>
    /// Starts the program and returns at once.
    /// </summary>
    public static void RunApplication(string path, string arguments, bool hidden)
    {
        Process.Start(CreateStartInfo(path, arguments, hidden));
    }

    public static void RunApplicationAndWaitForExit(string path, string arguments, bool hidden)
    {
        using (Process process = Process.Start(CreateStartInfo(path, arguments, hidden)))
        {
            process.WaitForExit();
        }
    }

    public static int RunApplicationReturnCode(string path, string arguments, bool hidden)
    {
        using (Process process = Process.Start(CreateStartInfo(path, arguments, hidden)))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    /// <summary>
    /// Runs the program hidden in its own folder and returns what it wrote to standard output.
    /// </summary>
    public static string RunApplicationAndGetOutput(string path, string arguments)
    {
        ProcessStartInfo startInfo = CreateStartInfo(path, arguments, true);
        startInfo.WorkingDirectory = Path.GetDirectoryName(path);
        startInfo.RedirectStandardOutput = true;
        using (Process process = Process.Start(startInfo))
        {
            // Read to the end before waiting, so a full pipe cannot block both processes.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    /// <summary>
    /// Arguments are passed as given.
    /// </summary>
    private static ProcessStartInfo CreateStartInfo(string path, string arguments, bool hidden)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo(path, arguments);
        startInfo.UseShellExecute = false;
        startInfo.CreateNoWindow = hidden;
        startInfo.WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal;
        return startInfo;
    }

    /// <summary>
    /// Quotes an argument by the Windows command-line rule, so the started process gets it intact.
    /// </summary>
    private static string QuoteArgument(string arg)
    {
        if (String.IsNullOrEmpty(arg))
        {
            return "\"\"";
        }
        if (arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
        {
            return arg;
        }
        string escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
        escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        return "\"" + escaped + "\"";
    }

    #endregion

    #region Install actions

    public static void RemoveLSCAppDataFolder()
    {
        string path = Path.Combine(AppDataPath, LSC_FOLDER);
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
    }

    public static void RemoveLSCProgramDataFolder()
    {
        if (Directory.Exists(ProgramDataLSCPath))
        {
            Directory.Delete(ProgramDataLSCPath, true);
        }
    }

    /// <summary>
    /// Copies the settings.xml shipped beside the executables into ProgramDataLSCPath when it is
    /// not there; an existing one is kept.
    /// </summary>
    public static void CheckIfProgramDataFilesExist()
    {
        string settings = Path.Combine(ProgramDataLSCPath, SETTINGS_FILE);
        if (!File.Exists(settings))
        {
            Directory.CreateDirectory(ProgramDataLSCPath);
            File.Copy(Path.Combine(LSCAppPath, SETTINGS_FILE), settings);
        }
    }

    /// <summary>
    /// Moves the diagnostic CLI logs left directly in the vendor folder into ProgramDataLDiagPath.
    /// </summary>
    public static void MoveExistingHWScanLogsToNewFolder()
    {
        foreach (string name in new[] { HWSCAN_LOG_FILE, HWSCAN_ERROR_LOG_FILE })
        {
            MoveFile(Path.Combine(ProgramDataEvritraPath, name), Path.Combine(ProgramDataLDiagPath, name));
        }
    }

    /// <summary>
    /// Moves the configuration-history logs left in the vendor folder (&lt;kind&gt;\log) into the same
    /// place under ProgramDataLSCPath.
    /// </summary>
    public static void MoveExistingConfHistoryLogsToNewFolder()
    {
        foreach (string kind in CONF_HISTORY_FOLDERS)
        {
            string oldFolder = Path.Combine(Path.Combine(ProgramDataEvritraPath, kind), "log");
            if (Directory.Exists(oldFolder))
            {
                string newFolder = Path.Combine(Path.Combine(ProgramDataLSCPath, kind), "log");
                foreach (string file in Directory.GetFiles(oldFolder))
                {
                    MoveFile(file, Path.Combine(newFolder, Path.GetFileName(file)));
                }
                Directory.Delete(Path.Combine(ProgramDataEvritraPath, kind), true);
            }
        }
    }

    /// <summary>
    /// A file already at the new place is kept and the old one dropped.
    /// </summary>
    private static void MoveFile(string source, string destination)
    {
        if (File.Exists(source))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            if (File.Exists(destination))
            {
                File.Delete(source);
            }
            else
            {
                File.Move(source, destination);
            }
        }
    }

    #endregion
}
