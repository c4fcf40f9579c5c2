using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace LSC.Tests
{
    /// <summary>
    /// LSCService.exe as the front end runs it: the dispatch, the status file, the launchers, the
    /// install lifecycle, the controllers, elevation and the 32-bit program, and the install check.
    /// </summary>
    public class ServiceTests
    {
        private const string StatusFile = "LSC/Local Store/lscStatus.xml";

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        // Job 1: the APPDATA= argument names the user's folder and is left out of the dispatch.
        [Fact]
        public void AppDataArgumentSetsTheUsersFolder()
        {
            var i = new Install();
            string user = i.Dir("other user");

            var run = i.Service("Namespace", "WMIController", "CreateEmptyXMLStatus", "APPDATA=" + Base64(user));

            Assert.Equal(0, run.ExitCode);
            Assert.True(File.Exists(Path.Combine(user, StatusFile)));
            Assert.False(File.Exists(Path.Combine(i.Env["APPDATA"], StatusFile)));
        }

        [Fact]
        public void DispatchErrors()
        {
            var i = new Install();

            Assert.Equal(new[] { "ERROR:::No args was passed." }, i.Service().Lines);
            Assert.Equal(new[] { "ERROR:::MethodType not equal a WMI." }, i.Service("Unknown", "Method").Lines);
            // Controller names match case-sensitively.
            Assert.Equal(new[] { "ERROR:::MethodType not equal a WMI." }, i.Service("actions", "UpdateStatus").Lines);
            // APPDATA= alone leaves no request: nothing is printed.
            Assert.Empty(i.Service("APPDATA=" + Base64(i.Scratch)).Lines);
            // A method a controller does not have, or not with that many strings.
            Assert.StartsWith("ERROR:::", i.Service("DiagController", "NoSuchMethod").Lines.Single());
            Assert.StartsWith("ERROR:::", i.Service("DiagController", "GetDevices").Lines.Single());
            Assert.StartsWith("ERROR:::", i.Service("Namespace", "WMIController", "NoSuchMethod").Lines.Single());
        }

        // Job 10: the status file is created with every screen at None, and UpdateStatus sets each
        // screen from its alert business (the hardware scan never ran).
        [Fact]
        public void StatusFileIsCreatedAndUpdated()
        {
            var i = new Install();
            string file = Path.Combine(i.Env["APPDATA"], StatusFile);

            Assert.Equal(0, i.Service("Namespace", "WMIController", "CreateSimpleTapXML").ExitCode);
            Assert.Equal(9, File.ReadAllText(file).Split(new[] { "status=\"None\"" }, StringSplitOptions.None).Length - 1);
            // TestStatus changes the warranty status in memory only.
            Assert.Empty(i.Service("Namespace", "WMIController", "TestStatus").Lines);
            Assert.DoesNotContain("Critical", File.ReadAllText(file));

            var run = i.Service("Actions", "UpdateStatus");

            Assert.Contains("hardwareCheckScreen", run.Json);
            Assert.Contains("id=\"hardwareCheckScreen\" label=\"Hardware scan\" status=\"NonCritical\"", File.ReadAllText(file));
        }

        // Job 12: the device manager opens through mmc, ExecuteCMD starts the program with its
        // arguments or with none, and KillWindiagProcesses ends the diagnostics service processes.
        [Fact]
        public void Launchers()
        {
            var i = new Install();

            var rows = i.Service("Namespace", "WMIController", "RunDeviceManeger").Rows;
            Assert.Equal("true", rows.Single()["ReturnValue"]);
            Assert.True(Eventually(() => i.Commands().Any(c => c.Contains("devmgmt.msc"))));

            i.Service("Namespace", "WMIController", "ExecuteCMD", Path.Combine(i.Root, "LSC.exe") + ":::-diag:::HWScan");
            Assert.True(Eventually(() => i.Commands().Contains("LSC.exe -diag HWScan")));
            i.Service("Namespace", "WMIController", "ExecuteCMD", Path.Combine(i.Root, "LSCNotify.exe"));
            Assert.True(Eventually(() => i.Commands().Contains("LSCNotify.exe ")));

            string copy = Path.Combine(i.Scratch, "LSCServiceDiag");
            File.Copy("/bin/sleep", copy);
            Install.Chmod(copy);
            using (var victim = Process.Start(copy, "300"))
            {
                Assert.Equal(0, i.Service("Namespace", "WMIController", "KillWindiagProcesses").ExitCode);
                Assert.True(victim.WaitForExit(5000));
            }
        }

        // Job 13: -initialize copies the settings, creates the hardware-scan task and the memory
        // data collector; -finalize removes them and stops and deletes the Windows service.
        [Fact]
        public void InstallLifecycle()
        {
            var i = new Install();
            string vendor = i.Dir("ProgramData/Evritra");
            File.WriteAllText(Path.Combine(vendor, "ldiag_errors.log"), "scan");
            i.Dir("AppData/LSC/Local Store");

            Assert.Equal(0, i.Service("-initialize").ExitCode);
            Assert.Equal("scan", File.ReadAllText(Path.Combine(vendor, "ldiag", "ldiag_errors.log")));
            Assert.False(File.Exists(Path.Combine(vendor, "ldiag_errors.log")));
            Assert.False(Directory.Exists(Path.Combine(i.Env["APPDATA"], "LSC")));
            Assert.NotEmpty(Directory.GetFiles(i.Env["ProgramData"], "settings.xml", SearchOption.AllDirectories));
            Assert.Contains(Directory.GetFiles(i.Env["LSC_TASKS_DIR"], "*", SearchOption.AllDirectories), f => f.Contains("CreateHardwareScanTask") || f.Contains("LSCHardwareScan"));
            Assert.NotEmpty(Directory.GetFileSystemEntries(i.Env["LSC_PLA_DIR"]));
            Assert.Contains(i.Commands(), c => c == "installService.bat " + Path.Combine(i.App, "LSCWinService.exe"));

            Assert.Equal(0, i.Service("-finalize").ExitCode);
            Assert.DoesNotContain(Directory.GetFiles(i.Env["LSC_TASKS_DIR"], "*", SearchOption.AllDirectories), f => f.Contains("HardwareScan"));
            Assert.Empty(Directory.GetFileSystemEntries(i.Env["LSC_PLA_DIR"]));
            Assert.Contains(i.Commands(), c => c.Contains("net.exe") && c.Contains("stop LSCWinService"));
            Assert.Contains(i.Commands(), c => c.Contains("sc.exe") && c.Contains("delete LSCWinService"));
        }

        // Job 13: -finalize also removes the memory data collector when it is not running, as after
        // a restart.
        [Fact]
        public void FinalizeRemovesAStoppedMemoryCollector()
        {
            var i = new Install();
            Assert.Equal(0, i.Service("-initialize").ExitCode);
            string set = Directory.GetFiles(i.Env["LSC_PLA_DIR"]).Single();
            File.WriteAllText(set, File.ReadAllText(set).Replace("Status=\"1\"", "Status=\"0\""));

            Assert.Equal(0, i.Service("-finalize").ExitCode);
            Assert.Empty(Directory.GetFileSystemEntries(i.Env["LSC_PLA_DIR"]));
        }

        // Job 14: each controller starts its monitors.
        [Fact]
        public void ControllersStartTheMonitors()
        {
            var i = new Install();
            i.Wmi("<class name=\"Win32_DiskDrive\"><instance Model=\"Disk 0\"/></class>");

            Assert.Contains("\"Token\":\"storage\"", i.Service("DiagController", "GetModules").Json);
            Assert.Contains(i.Commands(), c => c == "lsc_cli.exe --LSC -A");
            Assert.Contains("Disk 0", i.Service("DiagController", "GetDevices", "storage").Json);
            Assert.Equal("null", i.Service("DiagController", "RunDiag", "-Mstorage -T1.1.1").Json);
            Assert.Contains(i.Commands(), c => c == "lsc_cli.exe --LSC -Mstorage -T1.1.1");

            Assert.StartsWith("[{\"IsConnectedToInternet\":", i.Service("SecurityController", "IsConnectedToInternet").Json);
            // With a Super I/O chip the system monitor first has its monitor program fetch new events.
            i.Wmi("<class namespace=\"root\\WMI\" name=\"NuvHsiInterface\"><instance InstanceName=\"SIO\"/></class>");
            Assert.Equal("{\"Messages\":[],\"ReturnCode\":0,\"Alert\":null}", i.Service("CheckupController", "GetSystemMonitorInformation").Json);
            Assert.Contains(i.Commands(), c => c == "ThinkStationSIOMonitor.exe -sync");

            // On the example machine shipped with the WMI stand-in: memory, and the snapshot baseline.
            i.Env["LSC_WMI_REPOSITORY"] = Path.Combine(i.App, "wmi-repository.xml");
            Assert.Contains("\"lstPhysicalMemories\":[{", i.Service("SystemController", "GetMemoryInformation").Json);
            Assert.Contains("\"HardDrives\":[{", i.Service("CheckupController", "InitBaselineFile").Json);
            Assert.True(File.Exists(Path.Combine(i.Env["APPDATA"], "LSC/Local Store/Snapshot/baseline.json")));

            Assert.Equal("null", i.Service("SupportController", "SaveClickData", "{\"EventName\":\"Open\",\"Variables\":[[\"eVar1\",\"memory\"]]}").Json);
            Assert.Contains(i.Commands(), c => c.Contains("Open") && c.Contains("memory"));
        }

        // Job 14 (snapshot): a machine whose memory modules cannot be read still gets its baseline,
        // with memory flagged unreadable (4); a baseline of the older ProgramData folder is kept
        // there until it is written to the new folder, then moved as it is.
        [Fact]
        public void SnapshotBaselineWithoutMemoryModulesOrFromTheOlderFolder()
        {
            var i = new Install();
            string json = i.Service("CheckupController", "InitBaselineFile").Json;
            Assert.Equal(4u, uint.Parse(Regex.Match(json, "\"ReturnCode\":([0-9]+)}$").Groups[1].Value) & 4);
            Assert.True(File.Exists(Path.Combine(i.Env["APPDATA"], "LSC/Local Store/Snapshot/baseline.json")));

            i = new Install();
            string older = Path.Combine(i.Dir("ProgramData/Evritra/LSC/Snapshot"), "baseline.json");
            File.WriteAllText(older, "{\"DateOfCreation\":\"01/02/2020\"}");
            // A file where the new folder goes: the baseline cannot be written there.
            string blocker = Path.Combine(i.Dir("AppData/LSC/Local Store"), "Snapshot");
            File.WriteAllText(blocker, "");
            Assert.StartsWith("ERROR:::", i.Service("CheckupController", "InitBaselineFile").Lines.Single());
            Assert.True(File.Exists(older));

            File.Delete(blocker);
            Assert.Contains("\"DateOfCreation\":\"01/02/2020\"", i.Service("CheckupController", "InitBaselineFile").Json);
            Assert.False(File.Exists(older));
            Assert.Contains("01/02/2020", File.ReadAllText(Path.Combine(blocker, "baseline.json")));
        }

        // Job 14 (hardware scan): the diagnostics CLI lists the machine's disks and memory modules, a
        // scan fails on a disk whose Status is not OK and the last scan is then reported failed;
        // predictive monitoring reports the disk whose failure is predicted.
        [Fact]
        public void HardwareScanOfADiskThatIsNotOkIsReportedFailed()
        {
            var i = new Install();
            i.Wmi(@"<class name=""Win32_DiskDrive""><instance Model=""Disk A"" Status=""OK""/>
                      <instance Model=""Disk B"" Status=""Pred Fail"" PNPDeviceID=""SCSI\B"" SerialNumber=""B2""/></class>
                    <class name=""Win32_PhysicalMemory""><instance BankLabel=""BANK 0""/><instance BankLabel=""BANK 1""/></class>
                    <class namespace=""root\WMI"" name=""MSStorageDriver_FailurePredictStatus"">
                      <property name=""PredictFailure"" type=""boolean""/><instance InstanceName=""SCSI\B_0"" PredictFailure=""true""/></class>");

            Assert.Matches("\"Token\":\"storage\",\"children\":\\[{\"Id\":\"0\",\"DisplayName\":\"Disk A\".*\"DisplayName\":\"Disk B\".*\"Token\":\"memory\"",
                i.Service("DiagController", "GetInformation").Json);
            Assert.Contains("\"DisplayName\":\"BANK 1\"", i.Service("DiagController", "GetDevices", "memory").Json);
            i.Service("DiagController", "RunDiag", "-Mstorage -T1.1.1");
            Assert.Contains("\"ScanResult\":1", i.Service("DiagController", "GetLastScanInfo").Json);

            string settings = Path.Combine(i.Dir("ProgramData/Evritra/LSC"), "settings.xml");
            File.WriteAllText(settings, File.ReadAllText(Path.Combine(i.App, "settings.xml")).Replace("<PredictiveMonitoring>0<", "<PredictiveMonitoring>1<"));
            Assert.Equal(Base64("true"), i.Service("CheckupController", "UpdatePredictiveInformation", "true").Lines.Single());
            Assert.Contains("\"Devices\":[{\"Status\":1,\"DeviceType\":\"storage\",\"DeviceName\":\"Disk B\",\"UDI\":\"B2\"",
                i.Service("CheckupController", "GetPredictiveInformation").Json);
        }

        // Job 14: a disk without a model has no display name, so the CLI's storage devices are left
        // out of all devices, which still answers.
        [Fact]
        public void AllDevicesLeaveOutAModuleWithADeviceWithoutAName()
        {
            var i = new Install();
            i.Wmi(@"<class name=""Win32_DiskDrive""><instance Model=""Disk A""/><instance Model=""""/></class>");

            Assert.Equal("[]", i.Service("DiagController", "GetAllDevices").Json);
        }

        // Job 15: a method that needs an administrator, run by a user who is not one, goes to the
        // host's elevation with the whole command line, the user's folder too, and prints nothing
        // itself.
        [Fact]
        public void UacMethodGoesToElevation()
        {
            var i = new Install();
            i.Uid = 65534;
            File.WriteAllText(i.Env["LSC_STUB_LOG"], "");
            Process.Start("chmod", "666 " + i.Env["LSC_STUB_LOG"]).WaitForExit();

            var run = i.Service("Namespace", "WMIController", "RemoveHardwareScanTask");

            Assert.Empty(run.Lines);
            Assert.True(Eventually(() => i.Commands().Any(c => c.StartsWith("runas ") && c.EndsWith("LSCService.exe Namespace WMIController RemoveHardwareScanTask"))));
            string user = "APPDATA=" + Base64(i.Dir("other user"));
            i.Service("Namespace", "WMIController", "RemoveHardwareScanTask", user);
            Assert.True(Eventually(() => i.Commands().Any(c => c.StartsWith("runas ") && c.EndsWith("LSCService.exe Namespace WMIController RemoveHardwareScanTask " + user))));
        }

        // Job 15: a 32-bit method of a controller runs in LSCService32.exe, whose answer is printed.
        [Fact]
        public void Requires32BitMethodRunsInThe32BitProgram()
        {
            var i = new Install();
            i.Wmi("<class name=\"Win32_Battery\"><instance DeviceID=\"BAT0-42\" Name=\"Primary\"/></class>");
            string user = "APPDATA=" + Base64(i.Dir("other user"));

            var run = i.Service("SystemController", "GetBatteryInformation", user);

            Assert.Contains("\"BarCodingNumber\":\"BAT0-42\"", run.Json);
            // Both programs took the request with the user's folder: LSCService.exe, then
            // LSCService32.exe, which ran it.
            string log = File.ReadAllText(Directory.GetFiles(i.Env["ProgramData"], "LSC.log", SearchOption.AllDirectories).Single());
            Assert.Equal(2, log.Split('\n').Count(l => l.Contains("Init") && l.Contains("GetBatteryInformation") && l.Contains(user)));
        }

        // Job 16: the warranty is no longer read.
        [Fact]
        public void WarrantyIsEmpty()
        {
            var run = new Install().Service("Namespace", "WMIController", "GetWarranty");

            Assert.Equal(0, run.ExitCode);
            Assert.Empty(run.Lines);
        }

        // The install check before UpdateStatus: passes as shipped; a missing listed file or a
        // missing Util.dll stops the request silently; debug.xml can turn the file check off.
        [Fact]
        public void InstallCheckBeforeUpdateStatus()
        {
            var i = new Install();
            Assert.Contains("Screen", i.Service("Actions", "UpdateStatus").Json);

            File.Delete(Path.Combine(i.App, "SuperIOCodes.xml"));
            Assert.Empty(i.Service("Actions", "UpdateStatus").Lines);
            // The other requests do not run the check.
            Assert.Equal("true", i.Service("Namespace", "WMIController", "RunDeviceManeger").Rows.Single()["ReturnValue"]);

            File.WriteAllText(Path.Combine(i.Root, "debug.xml"), "<debug><VerifyFiles>0</VerifyFiles></debug>");
            Assert.Contains("Screen", i.Service("Actions", "UpdateStatus").Json);

            File.Delete(Path.Combine(i.App, "Util.dll"));
            Assert.Empty(i.Service("Actions", "UpdateStatus").Lines);
        }

        // An install under a folder whose name starts with App, such as AppData, passes the check.
        [Fact]
        public void InstallCheckPassesUnderAnAppDataFolder()
        {
            var i = new Install(Path.Combine("AppData", "LSC"));

            Assert.Contains("Screen", i.Service("Actions", "UpdateStatus").Json);
        }

        // Both lists count: files of the root, and folders of App by their bare name.
        [Fact]
        public void InstallCheckFailsForAMissingRootFileOrAppFolder()
        {
            var i = new Install();
            File.Delete(Path.Combine(i.Root, "LSCNotify.exe"));
            Assert.Empty(i.Service("Actions", "UpdateStatus").Lines);

            i = new Install();
            Directory.Delete(Path.Combine(i.App, "ldiag"), true);
            Assert.Empty(i.Service("Actions", "UpdateStatus").Lines);
        }
    }
}
