/*
 * Checks the configuration history that the WMIController methods return: software changes,
 * restore points, critical events and start-mode changes of services. Each test builds a fresh
 * Install with registry values, WMI classes or a saved software log, triggers the collection and
 * then reads rows back through the day and month queries. Software and service histories compare
 * snapshots, so the first collecting call only records a baseline and a later call logs the
 * differences. Restore points and events are gathered by GetConfHistoryForcedData before they are
 * queried, and every row's Date comes back as an invariant MM/dd/yyyy string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace LSC.Tests
{
    /// <summary>
    /// Job 7: the configuration history of installed programs and restore points.
    /// </summary>
    public class ConfHistoryTests
    {
        /// <summary>
        /// Each installed program is one subkey under this key; the subkey name ("One", "Two")
        /// identifies the entry, and DisplayName and DisplayVersion give its name and version.
        /// </summary>
        private const string Uninstall = @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        [Fact]
        public void SoftwareChangesAreLoggedFromTheSecondSnapshotOnAndShownOnTheCalendar()
        {
            var i = new Install();
            i.Registry(Uninstall + "One", "DisplayName", "App One", "DisplayVersion", "1.0");

            // The first snapshot is only the baseline.
            Assert.Empty(i.Service("Namespace", "WMIController", "GetSoftwareChangesData").Rows);

            // Second state: One goes from 1.0 to 2.0 and Two is new, so the expected history has
            // three rows, with the upgrade split into a Remove of 1.0 and an Add of 2.0.
            i.Registry(Uninstall + "One", "DisplayName", "App One", "DisplayVersion", "2.0");
            i.Registry(Uninstall + "Two", "DisplayName", "App Two", "DisplayVersion", "5");
            // This call compares against the baseline and logs the differences with today's date,
            // which is why the day query below uses today.
            i.Service("Namespace", "WMIController", "GetSoftwareChangesData");

            DateTime today = DateTime.Today;
            var rows = i.Service("Namespace", "WMIController", "GetProgramSoftwareChangeDataByDay",
                today.Day.ToString(), today.Month.ToString(), today.Year.ToString()).Rows;
            // The rows are sorted as joined strings, so the assertion does not depend on the order
            // the service returns them in.
            Assert.Equal(new[] { "App One 1.0 Remove", "App One 2.0 Add", "App Two 5 Add" },
                rows.Select(r => r["Name"] + " " + r["Version"] + " " + r["Command"]).OrderBy(s => s));
            Assert.All(rows, r => Assert.Equal("Software", r["Type"]));
            // The invariant culture keeps the slashes literal, which matches the service's date
            // format whatever the test machine's culture is.
            Assert.All(rows, r => Assert.Equal(today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), r["Date"]));

            var calendar = i.Service("Namespace", "WMIController", "GetConfHistoryData", today.Month.ToString(), today.Year.ToString()).Rows;
            // The month calendar is expected to list the three changes logged today as Type
            // "System", so the count matches the rows found above.
            Assert.Equal(3, calendar.Count(r => r["Type"] == "System"));
        }

        [Fact]
        public void DayAndMonthWindowsIncludeTheirStartAndExcludeTheirEnd()
        {
            var i = new Install();
            // The entries straddle the edges: 23:59 on the 5th and midnight on the 6th probe the
            // end of the day, the 1st at midnight the start of the month, and 1 April at midnight
            // the end of the month.
            WriteSoftwareLog(i, Entry("Late", "2024-03-05T23:59:00"), Entry("Midnight", "2024-03-06T00:00:00"),
                Entry("First", "2024-03-01T00:00:00"), Entry("NextMonth", "2024-04-01T00:00:00"));

            // The window for 5 March 2024 is [5 March 00:00, 6 March 00:00), so Late is in and
            // Midnight, at the excluded end, is out.
            var day = i.Service("Namespace", "WMIController", "GetProgramSoftwareChangeDataByDay", "5", "3", "2024").Rows;
            // The window for March is [1 March, 1 April): First is its included start and
            // NextMonth its excluded end, which leaves three rows.
            var month = i.Service("Namespace", "WMIController", "GetProgramSoftwareChangeDataByMonth", "3", "2024").Rows;

            Assert.Equal("Late", day.Single()["Name"]);
            Assert.Equal("03/05/2024", day.Single()["Date"]);
            Assert.Equal(new[] { "First", "Late", "Midnight" }, month.Select(r => r["Name"]).OrderBy(s => s));
        }

        [Fact]
        public void AtMostFiftyEntriesAreReportedPerDay()
        {
            var i = new Install();
            // Sixty entries on 5 March, one a minute from 10:00 to 10:59 (n % 60 keeps the minute
            // in 00..59), plus one entry on 6 March that tests whether the cap spills over into
            // another day.
            var entries = Enumerable.Range(0, 60).Select(n => Entry("Busy" + n, "2024-03-05T10:" + (n % 60).ToString("00") + ":00"))
                .Concat(new[] { Entry("Quiet", "2024-03-06T10:00:00") }).ToArray();
            WriteSoftwareLog(i, entries);

            var month = i.Service("Namespace", "WMIController", "GetProgramSoftwareChangeDataByMonth", "3", "2024").Rows;

            // The cap is per day and not per month, because Quiet on the 6th still appears after
            // 50 rows of the 5th.
            Assert.Equal(50, month.Count(r => r["Date"] == "03/05/2024"));
            Assert.Equal("Quiet", month.Single(r => r["Date"] == "03/06/2024")["Name"]);
            // The newest entries of the full day are the ones kept.
            Assert.Contains(month, r => r["Name"] == "Busy59");
            // Keeping the 50 newest of the 60 drops Busy0 to Busy9 (10:00 to 10:09) and leaves
            // Busy10 to Busy59.
            Assert.DoesNotContain(month, r => r["Name"] == "Busy0");
        }

        [Fact]
        public void RestorePointsAreDatedByTheirCreationTime()
        {
            var i = new Install();
            // CreationTime uses the DMTF datetime form yyyyMMddHHmmss.ffffff followed by the UTC
            // offset in minutes, so the first point is 5 March 2024 14:30:05 and the second is 12
            // April 2024 09:00:00.
            i.Wmi(@"<class namespace=""root\DEFAULT"" name=""SystemRestore"">
                      <property name=""CreationTime"" type=""datetime""/><property name=""SequenceNumber"" type=""uint32""/>
                      <property name=""RestorePointType"" type=""uint32""/><property name=""EventType"" type=""uint32""/>
                      <instance Description=""Installed Driver"" CreationTime=""20240305143005.000000-000"" SequenceNumber=""7"" RestorePointType=""10"" EventType=""100""/>
                      <instance Description=""Windows Update"" CreationTime=""20240412090000.000000-000"" SequenceNumber=""8"" RestorePointType=""0"" EventType=""100""/>
                    </class>");

            // Restore points are read only by the forced refresh, so the queries that follow
            // depend on this call.
            i.Service("Namespace", "WMIController", "GetConfHistoryForcedData");
            var march = i.Service("Namespace", "WMIController", "GetRestorePointDataByMonth", "3", "2024").Rows;
            // Querying by day finds the second point on its own date, which shows that each point
            // is dated by CreationTime and not by the time of the refresh.
            var aprilTwelfth = i.Service("Namespace", "WMIController", "GetRestorePointDataByDay", "12", "4", "2024").Rows;

            Assert.Equal("Installed Driver", march.Single()["Description"]);
            Assert.Equal("03/05/2024", march.Single()["Date"]);
            Assert.Equal("RestorePoint", march.Single()["Type"]);
            Assert.Equal("Windows Update", aprilTwelfth.Single()["Description"]);
        }

        // Critical events are read from the Application log by the forced refresh; a day's events
        // come in pages of 50, so the page after the last holds none.
        [Fact]
        public void CriticalEventsOfADayFillItsFirstPageOnly()
        {
            var i = new Install();
            // Both events are on 5 March 2024, at 09:30:15 and at 10:15:00; declaring
            // TimeGenerated as datetime lets these values be read as dates.
            i.Wmi(@"<class name=""Win32_NTLogEvent""><property name=""TimeGenerated"" type=""datetime""/>
                      <instance Logfile=""Application"" SourceName=""Application Error"" TimeGenerated=""20240305093015.000000-000"" Message=""Faulting application name: one.exe""/>
                      <instance Logfile=""Application"" SourceName=""Windows Error Reporting"" TimeGenerated=""20240305101500.000000-000"" Message=""Fault bucket two.exe""/>
                    </class>");

            i.Service("Namespace", "WMIController", "GetConfHistoryForcedData");
            // The last argument is the page index; page 0 holds the day's first 50 events.
            var first = i.Service("Namespace", "WMIController", "GetCriticalEventsDataByDay", "5", "3", "2024", "0").Rows;
            // Page 1 would start at the 51st event, so with two events it is empty.
            var second = i.Service("Namespace", "WMIController", "GetCriticalEventsDataByDay", "5", "3", "2024", "1").Rows;

            Assert.Equal(new[] { "Fault bucket two.exe", "Faulting application name: one.exe" }, first.Select(r => r["Description"]).OrderBy(s => s));
            Assert.Empty(second);
        }

        // A service whose start mode becomes Manual is logged as Add, any other change as Remove.
        [Fact]
        public void StartModeChangesOfServicesAreLoggedFromTheSecondSnapshotOn()
        {
            var i = new Install();
            // Format template: {0} is the Spooler's StartMode and {1} is wuauserv's.
            const string services = @"<class name=""Win32_Service"">
                      <instance Name=""Spooler"" Caption=""Print Spooler"" State=""Running"" StartMode=""{0}""/>
                      <instance Name=""wuauserv"" Caption=""Windows Update"" State=""Stopped"" StartMode=""{1}""/>
                    </class>";
            // The first snapshot (Spooler Auto, wuauserv Manual) is only the baseline and logs
            // nothing.
            i.Wmi(string.Format(services, "Auto", "Manual"));
            i.Service("Namespace", "WMIController", "GetConfHistoryForcedData");
            // Spooler goes from Auto to Manual, which is logged as Add, and wuauserv goes from
            // Manual to Disabled, which is logged as Remove.
            i.Wmi(string.Format(services, "Manual", "Disabled"));
            i.Service("Namespace", "WMIController", "GetConfHistoryForcedData");

            DateTime today = DateTime.Today;
            var rows = i.Service("Namespace", "WMIController", "GetProgramInitServiceDataByDay",
                today.Day.ToString(), today.Month.ToString(), today.Year.ToString()).Rows;

            Assert.Equal(new[] { "Print Spooler Add", "Windows Update Remove" }, rows.Select(r => r["Name"] + " " + r["Command"]).OrderBy(s => s));
        }

        [Fact]
        public void AMissingSourceGivesAnEmptyHistoryNotAnError()
        {
            var i = new Install();
            // The class is declared with an error attribute, and the test expects reading it to
            // produce no restore points instead of failing the refresh.
            i.Wmi(@"<class namespace=""root\DEFAULT"" name=""SystemRestore"" error=""Access denied""/>");

            i.Service("Namespace", "WMIController", "GetConfHistoryForcedData");

            Assert.Empty(i.Service("Namespace", "WMIController", "GetRestorePointDataByMonth", "3", "2024").Rows);
            Assert.Empty(i.Service("Namespace", "WMIController", "GetSoftwareChangesData").Rows);
        }

        private static string Entry(string name, string date)
        {
            // Each entry has Version 1 and Command Add; the date is an ISO 8601 time without an
            // offset, which the day and month windows above compare against.
            return "<SoftwareChangeLOG><Name>" + name + "</Name><Version>1</Version><Command>Add</Command><Date>" + date + "</Date></SoftwareChangeLOG>";
        }

        /// <summary>The saved change log, as the program writes it under ProgramData.</summary>
        private static void WriteSoftwareLog(Install i, params string[] entries)
        {
            string dir = Path.Combine(i.Env["ProgramData"], "Evritra", "LSC", "SoftwareChange", "log");
            Directory.CreateDirectory(dir);
            // The root element follows XmlSerializer's naming for a list of SoftwareChangeLOG;
            // Encoding.UTF8 writes a byte order mark before the XML.
            File.WriteAllText(Path.Combine(dir, "logsoftware.fit"), "<ArrayOfSoftwareChangeLOG>" + string.Join("", entries) + "</ArrayOfSoftwareChangeLOG>", Encoding.UTF8);
        }
    }
}
