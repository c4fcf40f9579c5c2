/*
 * Checks what the service reports about the machine. Each test prepares settings.xml, WMI classes,
 * event log files or a loopback HTTP server, calls a controller method and looks for fragments of
 * its JSON. Settings copies the shipped settings.xml into ProgramData with chosen elements
 * overwritten, and Setting reads one element back, so a test can see what the service stored
 * between calls. ProductListServer answers successive requests from a fixed script and records
 * their If-Modified-Since headers. The predictive test compares those headers across five calls.
 * The memory tests feed firmware tables and PLA log files, and the storage test feeds disks,
 * partitions, their links to drive letters, and volumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace LSC.Tests
{
    /// <summary>
    /// What the data layer reads from the machine, through the monitors LSCService.exe starts: the
    /// predictive product list from the server named in settings.xml, the firmware's memory tables,
    /// and the disks with their partitions and volumes.
    /// </summary>
    public class DataTests
    {
        /// <summary>The machine's settings.xml: the shipped one with these elements set.</summary>
        private static string Settings(Install i, params string[] nameValues)
        {
            string dir = Path.Combine(i.Env["ProgramData"], "Evritra", "LSC");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "settings.xml");
            var xml = new XmlDocument();
            xml.Load(Path.Combine(i.App, "settings.xml"));
            // The arguments are name/value pairs; the n + 1 bound means a trailing name without a
            // value is ignored.
            for (int n = 0; n + 1 < nameValues.Length; n += 2)
            {
                // The indexer returns null for an absent element, so each name must already exist
                // under config in the shipped file, or this line throws NullReferenceException.
                xml["config"][nameValues[n]].InnerText = nameValues[n + 1];
            }
            // The result goes to the ProgramData copy, and the shipped file in the App folder is
            // left unchanged.
            xml.Save(path);
            return path;
        }

        private static string Setting(string settingsPath, string name)
        {
            // The file is loaded again on every read, so this returns whatever the service last
            // wrote and not a cached value.
            var xml = new XmlDocument();
            xml.Load(settingsPath);
            return xml["config"][name].InnerText;
        }

        /// <summary>
        /// A web server on loopback answering each request with the next status (and, for 200, the
        /// body); it records each request's If-Modified-Since header (null when absent).
        /// </summary>
        private sealed class ProductListServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Thread thread;
            public readonly string Url;
            /// <summary>
            /// Holds one header value per request, in arrival order. The server thread adds under a
            /// lock on the list, and the test reads it only after its calls have returned.
            /// </summary>
            public readonly List<string> IfModifiedSince = new List<string>();

            public ProductListServer(params object[] answers)
            {
                // Binding port 0 makes the system pick a free port; the probe is stopped so that
                // HttpListener can bind the same port next.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // The listener prefix is the server root, so a request to any path gets the next
                // scripted answer; Url is only the address that goes into settings.
                Url = "http://127.0.0.1:" + port + "/predictive.xml";
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The thread takes exactly one request per scripted answer, in order, and ends
                // after the last one, so extra requests get no response.
                thread = new Thread(() =>
                {
                    foreach (object answer in answers)
                    {
                        HttpListenerContext context;
                        try
                        {
                            // GetContext blocks until a request arrives; once Dispose closes the
                            // listener it throws, and the thread returns.
                            context = listener.GetContext();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        lock (IfModifiedSince)
                        {
                            IfModifiedSince.Add(context.Request.Headers["If-Modified-Since"]);
                        }
                        // A string answer is sent with status 200 as an XML body, and a boxed int
                        // is sent as that status with an empty body; any other type fails the
                        // cast.
                        if (answer is string)
                        {
                            byte[] body = Encoding.UTF8.GetBytes((string)answer);
                            context.Response.StatusCode = 200;
                            context.Response.ContentType = "text/xml";
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = (int)answer;
                        }
                        // Closing the response sends it and ends the request, which lets the
                        // client's call return.
                        context.Response.Close();
                    }
                });
                // As a background thread it cannot keep the test process alive while it is blocked
                // in GetContext.
                thread.IsBackground = true;
                thread.Start();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        // Job 14 (predictive): the product list comes from the address in settings.xml; the last
        // fetch's date goes out as If-Modified-Since, 304 keeps the stored decision and date, so does
        // a server error within 30 days of that fetch, and 404 clears both so the next request goes
        // out without a date.
        [Fact]
        public void PredictiveProductListIsFetchedFromTheConfiguredServer()
        {
            var i = new Install();
            // Product name 20ABCD1234 matches the white-list pattern 20AB* and not the black-list
            // pattern 20AC*, so the first answer turns the predictive screen on.
            i.Wmi(@"<class name=""Win32_ComputerSystemProduct""><instance Name=""20ABCD1234"" Version=""ThinkPad X1""/></class>");
            string list = @"<predictive><storage><mtmList type=""white""><x>20AB*</x></mtmList>
                            <mtmList type=""black""><x>20AC*</x></mtmList></storage></predictive>";
            // The script pairs with the five service calls below: 200 with the list, then 304,
            // 500, 404 and 304.
            using (var server = new ProductListServer(list, 304, 500, 404, 304))
            {
                string settings = Settings(i, "PredictiveServerUrl", server.Url);

                // The first call has no stored date, so it sends no If-Modified-Since; the list's
                // answer stores decision 1 and the fetch date.
                Assert.Contains("\"ShowPredictiveScreen\":true", i.Service("CheckupController", "GetPredictiveInformation").Json);
                Assert.Equal("1", Setting(settings, "ShowPredictiveScreen"));
                string fetched = Setting(settings, "PredictiveRequestDate");
                Assert.NotEqual("", fetched);

                // The 304 answer leaves the stored date unchanged.
                Assert.Contains("\"ShowPredictiveScreen\":true", i.Service("CheckupController", "GetPredictiveInformation").Json);
                Assert.Equal(fetched, Setting(settings, "PredictiveRequestDate"));

                // Within 30 days of the stored fetch, the 500 answer keeps decision 1 and the
                // date.
                Assert.Contains("\"ShowPredictiveScreen\":true", i.Service("CheckupController", "GetPredictiveInformation").Json);
                Assert.Equal("1", Setting(settings, "ShowPredictiveScreen"));
                Assert.Equal(fetched, Setting(settings, "PredictiveRequestDate"));

                // The 404 answer sets the decision to 0 and empties the date.
                Assert.Contains("\"ShowPredictiveScreen\":false", i.Service("CheckupController", "GetPredictiveInformation").Json);
                Assert.Equal("0", Setting(settings, "ShowPredictiveScreen"));
                Assert.Equal("", Setting(settings, "PredictiveRequestDate"));

                // The fifth call is made only for the header it sends; what its 304 answer does is
                // not checked.
                i.Service("CheckupController", "GetPredictiveInformation");

                // Index n is the header of the nth call from zero: no date at first, the stored
                // date for calls two to four, and none again after the 404 cleared it.
                Assert.Null(server.IfModifiedSince[0]);
                Assert.NotNull(server.IfModifiedSince[1]);
                Assert.Equal(server.IfModifiedSince[1], server.IfModifiedSince[2]);
                Assert.Equal(server.IfModifiedSince[1], server.IfModifiedSince[3]);
                Assert.Null(server.IfModifiedSince[4]);
            }
        }

        // Job 14 (memory): the supported maximum is the memory arrays' capacity (kilobytes), each
        // module's type is its SMBIOS type, and an "Other" form factor counts as soldered on.
        [Fact]
        public void MemoryLimitsAndModulesComeFromTheFirmwareTables()
        {
            var i = new Install();
            // MaxCapacity is in kilobytes: 33554432 × 1024 = 34359738368 bytes (32 GiB), the value
            // expected for both maxMemory and maxSlotMemory.
            i.Wmi(@"<class name=""Win32_PhysicalMemoryArray"">
                      <property name=""MaxCapacity"" type=""uint32""/><property name=""MemoryDevices"" type=""uint16""/>
                      <instance MaxCapacity=""33554432"" MemoryDevices=""2""/>
                    </class>
                    <class name=""Win32_PhysicalMemory"">
                      <property name=""Capacity"" type=""uint64""/><property name=""FormFactor"" type=""uint16""/>
                      <property name=""MemoryType"" type=""uint16""/><property name=""SMBIOSMemoryType"" type=""uint32""/>
                      <property name=""Speed"" type=""uint32""/>
                      <instance BankLabel=""BANK 0"" DeviceLocator=""ChannelA-DIMM0"" Capacity=""8589934592"" FormFactor=""1"" MemoryType=""0"" SMBIOSMemoryType=""26"" Speed=""2666""/>
                      <instance BankLabel=""BANK 2"" DeviceLocator=""ChannelB-DIMM0"" Capacity=""4294967296"" FormFactor=""12"" MemoryType=""24"" SMBIOSMemoryType=""0"" Speed=""1600""/>
                    </class>");

            string json = i.Service("SystemController", "GetMemoryInformation").Json;

            Assert.Contains("\"maxMemory\":34359738368", json);
            Assert.Contains("\"maxSlotMemory\":34359738368", json);
            // The installed total is 8589934592 + 4294967296 = 12884901888 bytes (8 GiB + 4 GiB).
            Assert.Contains("\"totalMachineMemory\":12884901888", json);
            // FormFactor 1 is Other, so this module is on board; FormFactor 12 (SODIMM) gives
            // false for BANK 2.
            Assert.Contains("\"Onboard\":true,\"BankLabel\":\"BANK 0\",\"Capacity\":8589934592", json);
            // SMBIOS memory type 26 is DDR4.
            Assert.Contains("\"MemoryType\":\"DDR4\",\"Speed\":2666", json);
            Assert.Contains("\"Onboard\":false,\"BankLabel\":\"BANK 2\"", json);
            // This module's SMBIOSMemoryType is 0, and the expected DDR3 matches its MemoryType
            // 24, which is DDR3 in the Win32_PhysicalMemory table.
            Assert.Contains("\"MemoryType\":\"DDR3\",\"Speed\":1600", json);
        }

        /// <summary>
        /// The memory data collector's start (event 1003 of process 4242) two days ago and five of
        /// its high-use alerts (event 2031), a second apart from the given time, in the PLA log.
        /// </summary>
        private static void MemoryUseAlerts(Install i, DateTime first)
        {
            // Six files, 1.log to 6.log: the first holds the collector-start event, the others the
            // alerts. Each has a header of fields, the event XML, and a closing NUL character.
            string log = i.Dir("eventlog/Microsoft-Windows-Diagnosis-Pla/Operational");
            const string Event = "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System><EventID>{0}</EventID><Execution ProcessID=\"4242\" ThreadID=\"0\"/></System>{1}</Event>";
            for (int n = 0; n < 6; n++)
            {
                // n = 0 is dated two days before first; n = 1 to 5 are dated first plus 0 to 4
                // seconds.
                DateTime time = n == 0 ? first.AddDays(-2) : first.AddSeconds(n - 1);
                string xml = n == 0 ? string.Format(Event, 1003, "<UserData><DataCollectorSetStart><Name>LSC Memory</Name></DataCollectorSetStart></UserData>") : string.Format(Event, 2031, "");
                // TimeGenerated is written as yyyyMMddHHmmssfff, local time down to milliseconds.
                File.WriteAllText(Path.Combine(log, (n + 1) + ".log"), "InstanceID: " + (n == 0 ? 1003 : 2031) + "\nEntryType: 4\nSource: Microsoft-Windows-Diagnosis-PLA\nCategory: 0\nTimeGenerated: "
                    + time.ToString("yyyyMMddHHmmssfff") + "\nReplacementStrings: 1\n" + xml + "\0");
            }
        }

        // Job 14 (memory): with less memory than supported, five high-use alerts of the memory data
        // collector on the day before raise the memory alert; those of today do not count.
        [Fact]
        public void MemoryAlertCountsTheHighUseAlertsOfTheDayBefore()
        {
            // 32 GiB are supported (33554432 KB) and 8 GiB are installed, so memory is below the
            // maximum, which the alert requires.
            const string machine = @"<class name=""Win32_PhysicalMemoryArray""><property name=""MaxCapacity"" type=""uint32""/><instance MaxCapacity=""33554432""/></class>
                    <class name=""Win32_PhysicalMemory""><property name=""Capacity"" type=""uint64""/><instance BankLabel=""BANK 0"" Capacity=""8589934592""/></class>";
            var i = new Install();
            i.Wmi(machine);
            // Yesterday 23:59 plus 0 to 4 seconds keeps all five alerts on the day before today.
            MemoryUseAlerts(i, DateTime.Today.AddMinutes(-1));
            Assert.Contains("\"Alert\":{\"Reloaded\":true,\"Id\":\"MemoryPerfomance\"", i.Service("SystemController", "GetMemoryInformation").Json);

            i = new Install();
            i.Wmi(machine);
            // Today 00:01 puts all five alerts on today, which does not count, so no alert is
            // raised.
            MemoryUseAlerts(i, DateTime.Today.AddMinutes(1));
            Assert.Contains("\"Alert\":null", i.Service("SystemController", "GetMemoryInformation").Json);
        }

        // Job 14 (storage devices): a partition shows the volume of the drive letter tied to it,
        // a GPT system partition is named as such, a partition with no volume is RAW, and a USB
        // disk is removable with the serial of its device path.
        [Fact]
        public void StorageDevicesAreTheDisksWithTheirPartitionsAndVolumes()
        {
            var i = new Install();
            i.Wmi(@"<class name=""Win32_DiskDrive"">
                      <property name=""Index"" type=""uint32""/><property name=""Size"" type=""uint64""/>
                      <instance DeviceID=""\\.\PHYSICALDRIVE0"" Index=""0"" InterfaceType=""SCSI"" MediaType=""Fixed hard disk media"" Manufacturer=""(Standard disk drives)""
                                Model=""FAST SSD 256"" SerialNumber=""  S3ABC12 "" FirmwareRevision=""1B2Q"" PNPDeviceID=""SCSI\DISK&amp;VEN_NVME\5&amp;1"" Size=""256060514304""/>
                      <instance DeviceID=""\\.\PHYSICALDRIVE1"" Index=""1"" InterfaceType=""USB"" MediaType=""Removable Media"" Manufacturer=""(Standard disk drives)""
                                Model=""Stick 16"" SerialNumber="""" FirmwareRevision=""1.00"" PNPDeviceID=""USBSTOR\DISK&amp;VEN_STICK&amp;PROD_16&amp;REV_1.00\AA0011BB&amp;0"" Size=""16008609792""/>
                    </class>
                    <class name=""Win32_DiskPartition"">
                      <property name=""DiskIndex"" type=""uint32""/><property name=""Index"" type=""uint32""/>
                      <property name=""Size"" type=""uint64""/><property name=""BootPartition"" type=""boolean""/>
                      <instance DeviceID=""Disk #0, Partition #0"" DiskIndex=""0"" Index=""0"" Type=""GPT: System"" Size=""272629760"" BootPartition=""false""/>
                      <instance DeviceID=""Disk #0, Partition #1"" DiskIndex=""0"" Index=""1"" Type=""GPT: Basic Data"" Size=""200000000000"" BootPartition=""false""/>
                      <instance DeviceID=""Disk #0, Partition #2"" DiskIndex=""0"" Index=""2"" Type=""GPT: Basic Data"" Size=""50000000000"" BootPartition=""false""/>
                      <instance DeviceID=""Disk #1, Partition #0"" DiskIndex=""1"" Index=""0"" Type=""Win95 w/Extended Int 13"" Size=""16000000000"" BootPartition=""true""/>
                    </class>
                    <class name=""Win32_LogicalDiskToPartition"">
                      <instance Antecedent=""\\EX\root\cimv2:Win32_DiskPartition.DeviceID=&quot;Disk #0, Partition #1&quot;"" Dependent=""\\EX\root\cimv2:Win32_LogicalDisk.DeviceID=&quot;C:&quot;""/>
                      <instance Antecedent=""\\EX\root\cimv2:Win32_DiskPartition.DeviceID=&quot;Disk #1, Partition #0&quot;"" Dependent=""\\EX\root\cimv2:Win32_LogicalDisk.DeviceID=&quot;E:&quot;""/>
                    </class>
                    <class name=""Win32_LogicalDisk"">
                      <property name=""Size"" type=""uint64""/><property name=""FreeSpace"" type=""uint64""/>
                      <instance DeviceID=""C:"" VolumeName=""Windows"" FileSystem=""NTFS"" Size=""200000000000"" FreeSpace=""150000000000""/>
                      <instance DeviceID=""E:"" VolumeName=""STICK"" FileSystem=""FAT32"" Size=""16000000000"" FreeSpace=""8000000000""/>
                    </class>");

            string json = i.Service("SystemController", "GetStorageDevicesInformation").Json;

            // DeviceID joins Model and the trimmed serial ("  S3ABC12 " becomes S3ABC12).
            // FreeSpace is the unpartitioned rest: 256060514304 − (272629760 + 200000000000 +
            // 50000000000) = 5787884544.
            Assert.Contains("\"Caption\":\"FAST SSD 256\",\"DeviceID\":\"FAST SSD 256 S3ABC12\",\"Removable\":false,\"FreeSpace\":\"5787884544\",\"Size\":\"256060514304\"", json);
            // Partitions are numbered from 1 after the disk ID, so Index 0 becomes :::1. The GPT
            // System type is named EFI_System_Partition, and with no drive letter linked its file
            // system is RAW.
            Assert.Contains("\"DeviceID\":\"FAST SSD 256 S3ABC12:::1\",\"Dsk_DeviceID\":null,\"Caption\":\"EFI_System_Partition\",\"FileSystem\":\"RAW\"", json);
            // Partition #1 is linked to C: through Win32_LogicalDiskToPartition, so it takes C:'s
            // caption, file system, name and sizes; these sizes are numbers, while the disk's are
            // strings.
            Assert.Contains("\"DeviceID\":\"FAST SSD 256 S3ABC12:::2\",\"Dsk_DeviceID\":null,\"Caption\":\"C:\",\"FileSystem\":\"NTFS\",\"VolumeName\":\"Windows\",\"Size\":200000000000,\"FreeSpace\":150000000000", json);
            // Partition #2 has no linked volume, so it gets the unnamed caption and RAW.
            Assert.Contains("\"DeviceID\":\"FAST SSD 256 S3ABC12:::3\",\"Dsk_DeviceID\":null,\"Caption\":\"StorageDevices_UnnamedPartition\",\"FileSystem\":\"RAW\"", json);
            // The stick's SerialNumber is empty, and AA0011BB is the last segment of its
            // PNPDeviceID with the trailing &0 dropped.
            Assert.Contains("\"Caption\":\"Stick 16\",\"DeviceID\":\"Stick 16 AA0011BB\",\"Removable\":true", json);
            // E: is linked to Disk #1, Partition #0, so the stick's only partition shows that
            // volume.
            Assert.Contains("\"Caption\":\"E:\",\"FileSystem\":\"FAT32\",\"VolumeName\":\"STICK\"", json);
        }
    }
}
