/*
 * Checks the inventory methods of WMIController and SecurityController. Each test builds an
 * Install and fills it with WMI classes, registry values or an environment setting. It then calls
 * a controller method through Service and asserts on the rows or JSON that come back. WMI data is
 * written as XML class elements, with instances as attributes and optional typed property
 * declarations or an error attribute. Some tests read the example machine's repository file
 * through LSC_WMI_REPOSITORY instead, and one rewrites that file between two calls, so each setup
 * step comes before the Service call meant to see it.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace LSC.Tests
{
    /// <summary>
    /// Jobs 2, 3, 4, 5, 6 and 11: the machine's inventory as LSCService.exe reports it.
    /// </summary>
    public class SystemInfoTests
    {
        [Fact]
        public void BiosIdentityIsTheSerialNumberAndVersion()
        {
            var i = new Install();
            i.Wmi(@"<class name=""Win32_BIOS""><instance SerialNumber=""PF0ABC12"" SMBIOSBIOSVersion=""N2HET70W""/></class>");

            // Single throws unless exactly one row comes back, so this also checks that one BIOS
            // instance yields one row.
            var bios = i.Service("Namespace", "WMIController", "Win32_BIOS").Rows.Single();

            Assert.Equal("PF0ABC12", bios["SerialNumber"]);
            Assert.Equal("N2HET70W", bios["SMBIOSBIOSVersion"]);
        }

        [Fact]
        public void HardwareInventoryReportsTheVideoCardWithItsDriver()
        {
            var i = new Install();
            // The PNPDeviceID holds &amp; because the data is XML, and the row reports it as a
            // plain ampersand; the same ID appears on the Win32_PnPSignedDriver instance, whose
            // date ends up in DriverVersion.
            i.Wmi(@"<class name=""Win32_VideoController"">
                      <property name=""AdapterRAM"" type=""uint32""/>
                      <instance Caption=""Graphics 620"" Name=""Graphics 620"" PNPDeviceID=""PCI\VEN_8086&amp;DEV_5917""
                                AdapterRAM=""1073741824"" AdapterCompatibility=""Chip Maker"" DriverVersion=""31.0.101""/>
                    </class>
                    <class name=""Win32_PnPSignedDriver"">
                      <instance DeviceID=""PCI\VEN_8086&amp;DEV_5917"" DriverVersion=""31.0.101"" DriverDate=""20240312000000.******+***""/>
                    </class>");

            var card = i.Service("Namespace", "WMIController", "GetSystemInfoVideoCard").Rows.Single();

            Assert.Equal("Graphics 620", card["Name"]);
            Assert.Equal(@"PCI\VEN_8086&DEV_5917", card["PNPDeviceID"]);
            // AdapterRAM is declared uint32 and 1073741824 fits in it, so the value comes back
            // unchanged as VideoCardMemory.
            Assert.Equal("1073741824", card["VideoCardMemory"]);
            Assert.Equal("Chip Maker", card["DriverProvider"]);
            Assert.Equal("31.0.101", card["DriverVersionOnly"]);
            // The driver date's leading digits 20240312 are shown as month-day-year, 03-12-2024,
            // after the version, while DriverVersionOnly keeps the version alone.
            Assert.Equal("31.0.101 03-12-2024", card["DriverVersion"]);
        }

        // On the example machine: WMI's cache level codes 3 to 5 are L1 to L3, and the thermal
        // zone's tenths of a kelvin (3132) are degrees Celsius.
        [Fact]
        public void ProcessorsGiveTheCacheLevelsAndTheTemperatureInCelsius()
        {
            var i = new Install();
            // The repository file lies in the install's App folder, which lets the test rewrite it
            // below and call again.
            i.Env["LSC_WMI_REPOSITORY"] = Path.Combine(i.App, "wmi-repository.xml");

            var rows = i.Service("Namespace", "WMIController", "GetSystemInfoProcessors").Rows;

            Assert.Equal(new[] { "L1", "L2", "L3" }, rows.Select(r => r["Level"]));
            // Worked number: 3132 tenths is 313.2 K, and 313.2 minus 273.15 is 40.05, reported as
            // "40".
            Assert.Equal("40", rows[0]["Temperature"]);

            // A cache that no association ties to a processor gets no row; the others are listed.
            string machine = i.Env["LSC_WMI_REPOSITORY"];
            // Each line is matched against the name followed by an escaped quote, so a name such
            // as Cache Memory 20 would survive the filter; dropping the lines for this cache
            // removes the L3 row.
            File.WriteAllLines(machine, File.ReadAllLines(machine).Where(l => !l.Contains("Cache Memory 2&quot;")));
            rows = i.Service("Namespace", "WMIController", "GetSystemInfoProcessors").Rows;
            Assert.Equal(new[] { "L1", "L2" }, rows.Select(r => r["Level"]));
        }

        // A driver record without a date gives the driver's version alone.
        [Fact]
        public void DriversWithoutADateGiveTheirVersion()
        {
            var i = new Install();
            // DriverDate is declared as a datetime property but no driver instance sets it, which
            // gives the missing-date case for all four device kinds at once.
            i.Wmi(@"<class name=""Win32_SoundDevice""><instance Caption=""Audio"" DeviceID=""HDAUDIO\FUNC_01"" Manufacturer=""Audio Maker""/></class>
                    <class name=""Win32_Keyboard""><instance DeviceID=""HID\KBD"" Description=""HID Keyboard Device""/></class>
                    <class name=""Win32_PointingDevice""><instance DeviceId=""HID\MOU"" Name=""Touchpad"" Manufacturer=""Pad Maker""/></class>
                    <class name=""Win32_VideoController""><instance Caption=""Graphics"" Name=""Graphics"" PNPDeviceID=""PCI\VEN_8086"" AdapterRAM=""0"" AdapterCompatibility=""Chip Maker"" DriverVersion=""31.0.101""/></class>
                    <class name=""Win32_PnPSignedDriver"">
                      <property name=""DriverDate"" type=""datetime""/>
                      <instance DeviceID=""HDAUDIO\FUNC_01"" DriverVersion=""6.0.9225.1""/>
                      <instance DeviceID=""HID\KBD"" DriverVersion=""10.0.19041.1"" Manufacturer=""(Standard keyboards)""/>
                      <instance DeviceID=""HID\MOU"" DriverVersion=""19.5.1"" InfName=""mouhid.inf""/>
                      <instance DeviceID=""PCI\VEN_8086"" DriverVersion=""31.0.101""/>
                    </class>");

            var card = i.Service("Namespace", "WMIController", "GetSystemInfoSoundCard").Rows.Single();
            var keyboard = i.Service("Namespace", "WMIController", "GetSystemInfoKeyboard").Rows.Single();
            var mouse = i.Service("Namespace", "WMIController", "GetSystemInfoMouse").Rows.Single();
            var video = i.Service("Namespace", "WMIController", "GetSystemInfoVideoCard").Rows.Single();

            Assert.Equal("6.0.9225.1", card["DriverVersion"]);
            Assert.Equal("10.0.19041.1", keyboard["DriverVersion"]);
            Assert.Equal("19.5.1", mouse["DriverVersion"]);
            // The mouse's Driver comes from the driver record's InfName, matched through the
            // pointing device's DeviceId HID\MOU.
            Assert.Equal("mouhid.inf", mouse["Driver"]);
            Assert.Equal("31.0.101", video["DriverVersion"]);
        }

        [Fact]
        public void InputDevicesAreTheKeyboardsFollowedByThePointingDevices()
        {
            var i = new Install();
            // The driver class is declared with a DeviceID property but has no instances, so
            // neither device has a driver record and both are still listed.
            i.Wmi(@"<class name=""Win32_Keyboard""><instance DeviceId=""KBD0"" Description=""Standard keyboard""/></class>
                    <class name=""Win32_PointingDevice""><instance DeviceId=""MOU0"" Name=""Touchpad"" Manufacturer=""Pad Maker""/></class>
                    <class name=""Win32_PnPSignedDriver""><property name=""DeviceID"" type=""string""/></class>");

            var rows = i.Service("Namespace", "WMIController", "GetSystemInfoInputDevices32").Rows;

            // The order is fixed: the keyboard's Description comes first, then the pointing
            // device's Name.
            Assert.Equal(new[] { "Standard keyboard", "Touchpad" }, rows.Select(r => r["Name"]));
        }

        [Fact]
        public void BatteryIsReadThroughThe32BitServiceAndDecoded()
        {
            var i = new Install();
            i.Wmi(@"<class name=""Win32_Battery""><instance DeviceID=""12345 Cell:Maker"" Name=""45N1001""/></class>");
            // This App Paths entry for pwmui.exe is what separates this test from the next one,
            // where the same battery without it gives empty values.
            i.Registry(@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\pwmui.exe", "Path", @"C:\Power Manager");

            var battery = i.Service("Namespace", "WMIController", "GetSystemInfoBattery").Rows.Single();

            Assert.Equal("45N1001", battery["Name"]);
            Assert.Equal("1", battery["Type"]);
            // The value holds colons, which the key:::Base64 line carries intact.
            Assert.Equal("12345 Cell:Maker", battery["BarCodingNumber"]);
        }

        [Fact]
        public void BatteryWithoutThePowerSoftwareGivesOneEmptyRow()
        {
            var i = new Install();
            i.Wmi(@"<class name=""Win32_Battery""><instance DeviceID=""12345"" Name=""45N1001""/></class>");

            // One row still comes back without the power software, with Name and BarCodingNumber
            // empty instead of the WMI values 45N1001 and 12345.
            var battery = i.Service("Namespace", "WMIController", "GetSystemInfoBattery").Rows.Single();

            Assert.Equal("", battery["Name"]);
            Assert.Equal("", battery["BarCodingNumber"]);
        }

        [Fact]
        public void BatteryAnswersWithTheHelpersErrorWhenTheHelperCannotRun()
        {
            var i = new Install();
            // With the 32-bit helper gone from the App folder, the battery call cannot run it and
            // answers with a single row whose ERRO text names that executable.
            File.Delete(Path.Combine(i.App, "LSCService32.exe"));

            var row = i.Service("Namespace", "WMIController", "GetSystemInfoBattery").Rows.Single();

            Assert.Contains("LSCService32.exe", row["ERRO"]);
        }

        [Fact]
        public void StorageSumsTheUsedSpaceOfLocalDisksAndFindsTheFreestOne()
        {
            var i = new Install();
            i.Wmi(@"<class name=""Win32_LogicalDisk"">
                      <property name=""DriveType"" type=""uint32""/><property name=""Size"" type=""uint64""/><property name=""FreeSpace"" type=""uint64""/>
                      <instance DeviceID=""C:"" Caption=""C:"" DriveType=""3"" Size=""1000"" FreeSpace=""100""/>
                      <instance DeviceID=""D:"" Caption=""D:"" DriveType=""3"" Size=""5000"" FreeSpace=""4000""/>
                      <instance DeviceID=""E:"" Caption=""E:"" DriveType=""5"" Size=""9000"" FreeSpace=""8000""/>
                    </class>");

            // Only DriveType 3 disks count: C: uses 1000 - 100 = 900 and D: uses 5000 - 4000 =
            // 1000, giving 1900, while E: of type 5 is skipped.
            var used = i.Service("Namespace", "WMIController", "GetTotalUsedSpace").Rows.Single();
            var freest = i.Service("Namespace", "WMIController", "GetLogicalMoreFreeSpace").Rows.Single();

            Assert.Equal("1900", used["TotalUsedSpace"]);
            // D: wins with 4000 free even though E: has 8000, because E: is not of the counted
            // drive type.
            Assert.Equal("D:", freest["Caption"]);
            Assert.Equal("4000", freest["FreeSpace"]);
        }

        [Fact]
        public void StorageAnswersWithAnErrorRowWhenWmiFails()
        {
            var i = new Install();
            // The error attribute makes the Win32_LogicalDisk query fail, and the call answers
            // with one row whose ERRO begins with that message instead of a total.
            i.Wmi(@"<class name=""Win32_LogicalDisk"" error=""Access denied""><property name=""DriveType"" type=""uint32""/></class>");

            var row = i.Service("Namespace", "WMIController", "GetTotalUsedSpace").Rows.Single();

            Assert.StartsWith("Access denied", row["ERRO"]);
        }

        [Fact]
        public void SoftwareInventoryListsEveryUninstallEntrySortedByName()
        {
            var i = new Install();
            const string uninstall = @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            i.Registry(uninstall + "Zed", "DisplayName", "Zed Editor", "DisplayVersion", "2.1", "Publisher", "Zed Inc");
            i.Registry(uninstall + "Tool", "DisplayName", "A Tool", "DisplayVersion", "1.0");
            // This Wow6432Node entry has the same display name as the 64-bit one yet is listed
            // too, so both registry views are read and the duplicate names are kept.
            i.Registry(@"HKLM\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Tool32", "DisplayName", "A Tool", "DisplayVersion", "0.9");
            // A key without a display name is no registered program.
            i.Registry(uninstall + "KB123", "ParentKeyName", "Zed");

            var rows = i.Service("Namespace", "WMIController", "GetSystemInfoInstalledPrograms").Rows;

            // Rows are sorted by display name, so both A Tool rows come before Zed Editor, and
            // KB123 adds no row.
            Assert.Equal(new[] { "A Tool", "A Tool", "Zed Editor" }, rows.Select(r => r["Name"]));
            // The A Tool entry has no Publisher value, and its Manufacturer comes back as an empty
            // string.
            Assert.Equal("", rows[0]["Manufacturer"]);
            Assert.Equal("Zed Inc", rows[2]["Manufacturer"]);
            Assert.Equal("2.1", rows[2]["Version"]);
        }

        // On the example machine: the base score is the WinSAT level, not a subscore, and the
        // logged-on user's Run key is read under the SID WMI gives for that user.
        [Fact]
        public void OperatingSystemAndStartupProgramsAreReadForTheMachineAndItsUser()
        {
            var i = new Install();
            i.Env["LSC_WMI_REPOSITORY"] = Path.Combine(i.App, "wmi-repository.xml");
            // The Run value sits under that user's SID in HKU, so Notes appearing among the
            // startup rows shows that this user's hive was read.
            i.Registry(@"HKU\S-1-5-21-1004336348-1177238915-682003330-1001\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "Notes", @"C:\Notes\notes.exe");

            var os = i.Service("Namespace", "WMIController", "GetSystemInfoOperatingSystem").Rows.Single();
            var startup = i.Service("Namespace", "WMIController", "GetSystemInfoStartupPrograms").Rows;

            Assert.Equal("5.9", os["BaseScore"]);
            Assert.Contains(startup, r => r["Name"] == "Notes");
        }

        [Fact]
        public void WebBrowsersAreTheRegisteredOnesListedOnceWithTheirCommand()
        {
            var i = new Install();
            // An empty value name sets the key's default value: the browser key's default is its
            // display name, and the shell\open\command key's default is the command line.
            i.Registry(@"HKLM\SOFTWARE\Clients\StartMenuInternet\browser.exe", "", "Some Browser");
            i.Registry(@"HKLM\SOFTWARE\Clients\StartMenuInternet\browser.exe\shell\open\command", "", "\"/opt/browser/browser.exe\" --new");
            // The Wow6432Node copy has the same key name and no command, and Single expects one
            // row, so the two registrations count as one browser.
            i.Registry(@"HKLM\SOFTWARE\Wow6432Node\Clients\StartMenuInternet\browser.exe", "", "Some Browser");

            var browser = i.Service("Namespace", "WMIController", "GetSystemInfoWebBrowsers").Rows.Single();

            Assert.Equal("Some Browser", browser["Name"]);
            Assert.Equal("\"/opt/browser/browser.exe\" --new", browser["Command"]);
        }

        [Fact]
        public void SharedPrintersAndFoldersAreTheMachinesShares()
        {
            var i = new Install();
            i.Wmi(@"<class name=""Win32_Share"">
                      <property name=""Type"" type=""uint32""/>
                      <instance Name=""Laser"" Path=""Laser,LocalsplOnly"" Description=""Office printer"" Type=""1""/>
                      <instance Name=""Docs"" Path=""C:\Docs"" Description=""Team documents"" Type=""0""/>
                      <instance Name=""print$"" Path=""C:\Windows\system32\spool\drivers"" Type=""0""/>
                    </class>");

            // In Win32_Share, Type 1 is a print queue and 0 a disk share, so Laser is the printer;
            // Single on the folder call also means print$ is left out, even though it is Type 0
            // too.
            var printer = i.Service("Namespace", "WMIController", "GetPrintersShared").Rows.Single();
            var folder = i.Service("Namespace", "WMIController", "GetFoldersShared").Rows.Single();

            Assert.Equal("Laser", printer["Name"]);
            Assert.Equal("Docs", folder["Name"]);
            // The folder's Path comes back unchanged; the printer's Path is not checked.
            Assert.Equal(@"C:\Docs", folder["Path"]);
        }

        [Fact]
        public void InternetConnectionIsTheMachineWideCheck()
        {
            var i = new Install();

            // This call runs before LSC_WMI_REPOSITORY is set, so it answers without the example
            // machine's data.
            var row = i.Service("Namespace", "WMIController", "IsConnectedToInternet").Rows.Single();

            Assert.Equal("True", row["IsConnectedToInternet"]);
            // Each adapter of the example machine is collected, so its return code is no longer INVALID.
            i.Env["LSC_WMI_REPOSITORY"] = Path.Combine(i.App, "wmi-repository.xml");
            // The JSON text must end with a ReturnCode of 0 that closes the last object and the
            // array.
            Assert.EndsWith("\"ReturnCode\":0}]", i.Service("SecurityController", "GetInternetConnectionInformation").Json);
            // An Access Connections key without its Path value leaves the adapter listed, with no path.
            i.Registry(@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Access Connections.exe", "Version", "6.0");
            // Contains checks the raw JSON text, so the field must be present with an empty string
            // value.
            Assert.Contains("\"AccessConnectionPath\":\"\"", i.Service("SecurityController", "GetInternetConnectionInformation").Json);
        }
    }
}
