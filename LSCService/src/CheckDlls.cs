/*
 * Runs a startup check for one service action. Check returns false when Util.dll is missing from
 * the base directory. Otherwise it runs VerifyFiles, which compares the top level of the install
 * root and of its App folder against name lists read from lscConfig.xml. A debug.xml under
 * Util.LSCRootPath can turn that comparison off; when that file is absent, the comparison runs.
 * Every failure gives false rather than throwing, and exceptions go to TryLog.
 */
using LSCController;
using Microsoft.Win32;
using System;
using System.Xml;
using System.Linq;
using Entity;
using System.IO;
using System.Security.Principal;
using System.Runtime.CompilerServices;

internal static class CheckDlls
{
    /// <summary>
    /// The folder comparison runs only after Util.dll has been found. Failing either step gives
    /// false.
    /// </summary>
    public static bool Check()
    {
        bool ok = true;
        if (!UtilDllExists())
        {
            ok = false;            
        }
        else if (!VerifyFiles())
        {
            ok = false;            
        }
        return ok;
    }

    private static bool UtilDllExists()
    {
        bool exists = false;
        try
        {
            string currentPath = System.AppDomain.CurrentDomain.BaseDirectory;
            exists = System.IO.File.Exists(currentPath + "Util.dll");
        }
        catch (Exception ex)
        {
            TryLog(ex);
        }
        return exists;
    }

    /// <summary>
    /// Not inlined, so the references to other assemblies here are resolved when this method is
    /// first compiled and called. That happens inside the caller's flow and this method's own try,
    /// rather than when Check is compiled.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool VerifyFiles()
    {
        bool ok = false;
        // verifica os arquivos da pasta de runtime e da pasta App
        try
        {
            // Any value from debug.xml that StringUtil.Equals does not match to "1" skips
            // verification and counts as success. A missing debug.xml, or an error while reading
            // it, keeps the default "1".
            if (StringUtil.Equals(GetDebugXmlVerifyFile(), "1"))
            {
                // Strips the "App" folder (with the host's separator) so the check runs from the
                // install root whether the process starts from the root or from its App subfolder.
                var currentPath = AppDomain.CurrentDomain.BaseDirectory;
                if (currentPath.EndsWith(Path.DirectorySeparatorChar + "App" + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    // Drops the trailing "App" plus separator, which is four characters: for
                    // example "X\App\" becomes "X\".
                    currentPath = currentPath.Substring(0, currentPath.Length - 4);
                }

                var configFile = currentPath + @"\lscConfig.xml";
                if (System.IO.File.Exists(configFile))
                {
                    var directoryNative = new DirectoryInfo(currentPath);
                    var directoryApp = new DirectoryInfo(Path.Combine(currentPath, "App"));

                    // Files
                    var filesNative = directoryNative.GetFiles("*", System.IO.SearchOption.TopDirectoryOnly);
                    var directoryNativeSubPATH = directoryNative.GetDirectories();
                    var filesApp = directoryApp.GetFiles("*", System.IO.SearchOption.TopDirectoryOnly);
                    var directoryAppSubPATH = directoryApp.GetDirectories();

                    // Each config value is a comma-separated list of expected names, matched
                    // exactly and case-sensitively. An empty value splits into one empty name that
                    // no entry matches, so the counts cannot agree.
                    var originListNative = GetConfigValue("FilesNativePath", configFile).Split(',');
                    var originListApp = GetConfigValue("FilesAppPath", configFile).Split(',');
                    
                    int checkedFilesNative = 0;
                    int checkedFilesApp = 0;

                    // native files
                    checkedFilesNative += CountFiles(filesNative, originListNative);
                    checkedFilesNative += CountFiles(directoryNativeSubPATH, originListNative);

                    // app files
                    checkedFilesApp += CountFiles(filesApp, originListApp);
                    checkedFilesApp += CountFiles(directoryAppSubPATH, originListApp);

                    Logger.getInstance().info("VerifyFiles should find " + originListApp.Length + " in DirectoryApp and found: " + checkedFilesApp);
                    Logger.getInstance().info("VerifyFiles should find " + originListNative.Length + " in DirectoryNative and found: " + checkedFilesNative);

                    // Passes only when each folder holds as many listed entries as its list has
                    // names. For example, a list of 3 names with 2 present gives 2 against 3 and
                    // fails. Unlisted extra entries do not matter. A name repeated in the list
                    // still matches only one entry, so the count falls short of the list length.
                    ok = (originListApp.Length == checkedFilesApp && originListNative.Length == checkedFilesNative);
                }
            }
            else
            {
                ok = true;
            }
        }
        catch (Exception e)
        {
            TryLog(e);
        }
        return ok;
    }

    /// <summary>
    /// Returns the text of the key element under the config root, or an empty string when the file
    /// is absent. A missing element makes the indexer return null, so reading InnerText throws, and
    /// VerifyFiles catches that as a failed check.
    /// </summary>
    private static string GetConfigValue(string key, string path)
    {
        string outValue = "";
        XmlDocument xDoc = new XmlDocument();
        if (File.Exists(path))
        {
            xDoc.Load(path);
            outValue = xDoc["config"][key].InnerText;
        }
        return outValue;
    }

    /// <summary>
    /// Counts files or directories whose bare name is in the list, so a name on the list can be met
    /// by a subfolder as well as by a file.
    /// </summary>
    private static int CountFiles<T>(T[] files, string[] list) where T : FileSystemInfo
    {
        int counter = 0;

        foreach (var file in files)
        {
            if (list.Contains(file.Name))
            {
                counter += 1;
            }
        }
        return counter;
    }

    private static string GetDebugXmlVerifyFile()
    {
        string result = "1";
        try
        {
            var debugConfigFile = Path.Combine(Util.LSCRootPath, "debug.xml");
            XmlDocument xDoc = new XmlDocument();
            if (File.Exists(debugConfigFile))
            {
                xDoc.Load(debugConfigFile);
                result = xDoc["debug"]["VerifyFiles"].InnerText;
            }
        }
        catch (Exception ex)
        {
            TryLog(ex);
        }
        return result;
    }

    // essa funcao serve so pra nao dar pau ao falhar no trylog
    public static void TryLog(Exception ex)
    {
        try
        {
            Log(ex);
        }
        catch (Exception)
        {            
            // nao pode dar pau no TryLog
        }
    }

    /// <summary>
    /// Kept as its own non-inlined method, so a failure to resolve ErrorHandler surfaces when Log
    /// is called, inside TryLog's try block.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]    
    private static void Log(Exception ex)
    {
        ErrorHandler.getInstance().Handle(ex);
    }
}
