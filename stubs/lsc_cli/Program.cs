// Stand-in for the maker's diagnostics CLI (App\ldiag\x64|x86\lsc_cli.exe): appends its command line to
// LSC_STUB_LOG and answers from the machine the WMI stand-in serves (LSC_WMI_REPOSITORY, unset: the App
// folder's wmi-repository.xml) what the hardware scan and predictive monitoring ask of it: -A, -M<token> -D,
// -M<token> -L, a scan (-M<token> [-T<test>]) and -Mpredictive -Tsmarttool. The hardware is not tested: a
// device fails when its WMI Status is other than OK, a disk's failure is predicted by
// MSStorageDriver_FailurePredictStatus.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

namespace LscCli
{
    internal static class Program
    {
        // Token, display name, WMI class of the devices, property naming a device, tests ("NAME:::id:::alias").
        private static readonly string[][] Modules =
        {
            new[] { "storage", "Storage", "Win32_DiskDrive", "Model", "QUICK_STORAGE:::1.1.1:::quick", "SMART_STATUS:::1.1.2:::smart" },
            new[] { "memory", "Memory", "Win32_PhysicalMemory", "BankLabel", "QUICK_MEMORY:::2.1.1:::quick", "EXTENDED_MEMORY:::2.2.1:::extended" },
        };

        // The CLI's log folder: ldiag in the vendor folder of the common application data.
        private static readonly string LogDirectory = Path.Combine(Environment.GetEnvironmentVariable("ProgramData")
            ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "ldiag");

        private static int Main(string[] args)
        {
            string stubLog = Environment.GetEnvironmentVariable("LSC_STUB_LOG");
            if (!string.IsNullOrEmpty(stubLog))
            {
                File.AppendAllText(stubLog, "lsc_cli.exe " + string.Join(" ", args) + "\n");
            }
            // Started by its Windows path under Mono, the application base is the folder before the first
            // backslash: the System.Management stand-in is loaded from this program's own folder.
            string home = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                new AssemblyName(e.Name).Name == "System.Management" ? Assembly.LoadFrom(Path.Combine(home, "System.Management.dll")) : null;
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LSC_WMI_REPOSITORY")))
            {
                Environment.SetEnvironmentVariable("LSC_WMI_REPOSITORY", Path.Combine(home, "..", "..", "wmi-repository.xml"));
            }
            return Run(args);
        }

        private static int Run(string[] args)
        {
            string token = Option(args, "-M");
            string[] module = Modules.FirstOrDefault(m => m[0] == token);
            List<ManagementBaseObject> devices = module == null ? null : Query(null, module[2]);

            if (args.Contains("-A"))
            {
                foreach (string[] m in Modules.Where(m => Query(null, m[2]).Count > 0))
                {
                    Console.Write(m[1] + ":::" + m[0] + "\r\n");
                }
            }
            else if (token == "predictive")
            {
                Predictive();
            }
            else if (devices == null || devices.Count == 0)
            {
                return 0;
            }
            else if (args.Contains("-D"))
            {
                for (int i = 0; i < devices.Count; i++)
                {
                    Console.WriteLine("ID:::" + i);
                    Console.WriteLine("DISPLAY_NAME:::" + Value(devices[i], module[3]));
                    foreach (string test in module.Skip(4))
                    {
                        Console.WriteLine("TEST_" + test + ":::1");
                    }
                }
            }
            else if (args.Contains("-L"))
            {
                foreach (string test in module.Skip(4))
                {
                    Console.Write(test.Substring(0, test.LastIndexOf(":::")) + "\r\n");
                }
            }
            else
            {
                Scan(module, devices, Option(args, "-T"));
            }
            return 0;
        }

        // Runs the module's test (all its tests without -T) on each device; the run's lines in
        // ldiag_errors.log read "<run> <date> <module>/<device> <test> <status>".
        private static void Scan(string[] module, List<ManagementBaseObject> devices, string testId)
        {
            DateTime now = DateTime.UtcNow;
            string run = now.Ticks + " " + now.ToString("yyyyMMdd'T'HHmmss'UTC'", CultureInfo.InvariantCulture);
            StringBuilder log = new StringBuilder();
            foreach (string id in module.Skip(4).Select(t => t.Split(new[] { ":::" }, StringSplitOptions.None)[1]).Where(id => testId == null || id == testId))
            {
                for (int i = 0; i < devices.Count; i++)
                {
                    string status = Value(devices[i], "Status") as string;
                    status = status == null || status == "OK" ? "SUCCESS" : "FAILED";
                    Console.WriteLine(module[0] + ":::" + i + ":::" + id + ":::" + status);
                    log.Append(run + " " + module[0] + "/" + i + " " + id + " " + status + "\r\n");
                }
            }
            Directory.CreateDirectory(LogDirectory);
            File.AppendAllText(Path.Combine(LogDirectory, "ldiag_errors.log"), log.ToString());
        }

        // predictive.log: one entry per disk, Status 1 (failed) when its failure is predicted, 0 when
        // it is not, 2 (unsupported) when the disk has no failure prediction.
        private static void Predictive()
        {
            List<ManagementBaseObject> predictions = Query("root\\WMI", "MSStorageDriver_FailurePredictStatus");
            var disks = Query(null, "Win32_DiskDrive").Select(d =>
            {
                ManagementBaseObject prediction = predictions.FirstOrDefault(p => string.Equals(Value(p, "InstanceName") as string, Value(d, "PNPDeviceID") + "_0", StringComparison.OrdinalIgnoreCase));
                int status = prediction == null ? 2 : true.Equals(Value(prediction, "PredictFailure")) ? 1 : 0;
                return new { Status = status, DeviceType = "storage", DeviceName = Value(d, "Model"), UDI = Value(d, "SerialNumber") };
            });
            Directory.CreateDirectory(LogDirectory);
            File.WriteAllText(Path.Combine(LogDirectory, "predictive.log"), new JavaScriptSerializer().Serialize(disks.ToList()));
        }

        private static string Option(string[] args, string prefix)
        {
            return args.Where(a => a.StartsWith(prefix) && a.Length > prefix.Length).Select(a => a.Substring(prefix.Length)).FirstOrDefault();
        }

        // The instances of a class; none when the machine lacks it.
        private static List<ManagementBaseObject> Query(string scope, string wmiClass)
        {
            try
            {
                return new ManagementObjectSearcher(scope, "SELECT * FROM " + wmiClass).Get().Cast<ManagementBaseObject>().ToList();
            }
            catch (ManagementException)
            {
                return new List<ManagementBaseObject>();
            }
        }

        // A property's value; null when the class does not have it.
        private static object Value(ManagementBaseObject row, string property)
        {
            try
            {
                return row[property];
            }
            catch (ManagementException)
            {
                return null;
            }
        }
    }
}
