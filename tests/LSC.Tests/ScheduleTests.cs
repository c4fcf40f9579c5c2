using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace LSC.Tests
{
    /// <summary>
    /// Jobs 8 and 9: the scheduled tasks and the software-update tool they start.
    /// </summary>
    public class ScheduleTests
    {
        private const string UpdateToolKey = @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\tvsu.exe";
        private const int Monthly = 4;

        [Fact]
        public void SoftwareUpdateScheduleRunsTheUpdateToolAndIsSavedInTheSettings()
        {
            var i = new Install();
            i.Registry(UpdateToolKey, "Path", "/opt/update");
            string settings = CopySettings(i);

            // Frequency 3 is monthly; 5 March 2024 is a Tuesday.
            i.Service("Namespace", "WMIController", "CreateTVSUSchedule", "3", "2024-03-05 10:00:00");

            XElement task = Task(i, "TVSUSoftwareUpdate");
            XElement exec = task.Element("Actions").Element("Exec");
            Assert.Equal("\"/opt/update/tvsu.exe\"", (string)exec.Attribute("Path"));
            Assert.Equal("/CM -search C -action LIST", (string)exec.Attribute("Arguments"));
            Assert.Equal(Monthly, (int)task.Element("Triggers").Element("Trigger").Attribute("Type"));
            XElement config = XElement.Load(settings);
            Assert.Equal("1", (string)config.Element("UpdateScheduleEnabled"));
            Assert.Equal("1", (string)config.Element("UpdateScheduleFrequencyIndex"));
            Assert.Equal("10", (string)config.Element("UpdateScheduleTimeIndex"));
            Assert.Equal("4", (string)config.Element("UpdateScheduleDayIndex"));
            Assert.Equal("2", (string)config.Element("UpdateScheduleDayOfWeekIndex"));
        }

        [Fact]
        public void RescheduleWithCodeFourRunsOnTheLastDayOfTheMonth()
        {
            var i = new Install();
            string settings = CopySettings(i);

            i.Service("Namespace", "WMIController", "HWScanReschedule", "03/05/2024 10:00:00", "4");

            XElement trigger = Task(i, "LSCHardwareScan").Element("Triggers").Element("Trigger");
            Assert.Equal(Monthly, (int)trigger.Attribute("Type"));
            Assert.True((bool)trigger.Attribute("RunOnLastDayOfMonth"));
            Assert.Equal("2024-03-31T00:00:00", (string)trigger.Attribute("StartBoundary"));
            Assert.Equal("4", (string)XElement.Load(settings).Element("HardwareCheckScheduleFrequencyIndex"));
        }

        [Fact]
        public void SoftwareUpdateInformationTellsWhereTheToolIsAndWhenItLastChecked()
        {
            var i = new Install();
            i.Registry(UpdateToolKey, "Path", "/opt/update");
            i.Registry(@"HKLM\SOFTWARE\Evritra\System Update", "LastCheckForUpdatesDateTime", "2024-03-05 10:00:00");

            var info = i.Service("Namespace", "WMIController", "GetTVSUInformation").Rows.Single();

            Assert.Equal("true", info["tvsuInstalled"]);
            Assert.Equal("03/05/2024 10:00:00", info["tvsuDtLastUpdate"]);
            Assert.Equal("/opt/update", info["tvsuApp"]);
            // On the IdeaPad family the tool's information is left out.
            i.Wmi(@"<class name=""Win32_ComputerSystemProduct""><instance Name=""81YH"" Version=""IdeaPad 5 14""/></class>
                    <class name=""Win32_OperatingSystem""><instance Version=""10.0.19045""/></class>");
            Assert.Empty(i.Service("Namespace", "WMIController", "GetTVSUInformation").Lines);
        }

        [Fact]
        public void SoftwareUpdateToolWithoutItsSettingsKeyCountsAsNotInstalled()
        {
            var i = new Install();
            i.Registry(UpdateToolKey, "Path", "/opt/update");

            var info = i.Service("Namespace", "WMIController", "GetTVSUInformation").Rows.Single();

            Assert.Equal("false", info["tvsuInstalled"]);
            Assert.Equal("", info["tvsuApp"]);
        }

        /// <summary>The settings.xml the install puts in the machine's program data.</summary>
        private static string CopySettings(Install i)
        {
            string dir = Path.Combine(i.Env["ProgramData"], "Evritra", "LSC");
            Directory.CreateDirectory(dir);
            string settings = Path.Combine(dir, "settings.xml");
            File.Copy(Path.Combine(i.App, "settings.xml"), settings);
            return settings;
        }

        /// <summary>The registered task of that name, in whichever task folder it was put.</summary>
        private static XElement Task(Install i, string name)
        {
            string file = Directory.GetFiles(i.Env["LSC_TASKS_DIR"], name + ".xml", SearchOption.AllDirectories).Single();
            return XElement.Load(file);
        }
    }
}
