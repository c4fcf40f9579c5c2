// Stands in for the Task Scheduler service (TaskSchedulerClass of taskschd.dll): registered tasks are files under LSC_TASKS_DIR.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TaskScheduler
{
    /// <summary>
    /// The task store is the folder named by LSC_TASKS_DIR (unset: "Tasks" beside this dll). A task
    /// folder is a directory, a registered task the file &lt;name&gt;.xml in it. A missing folder or
    /// task throws FileNotFoundException, as the scheduler does.
    /// </summary>
    public class TaskSchedulerClass
    {
        public void Connect(object serverName, object user, object domain, object password)
        {
            // All four arguments are ignored, so no remote computer or credentials are used; the
            // scheduler's Connect can reach the named computer as the given user, while this one
            // only makes sure the store folder exists.
            Directory.CreateDirectory(StoreFolder());
        }

        public ITaskDefinition NewTask(uint flags)
        {
            return new TaskDefinition();
        }

        /// <summary>
        /// "\" and "" are the root folder; "\a\b" a folder below it.
        /// </summary>
        public ITaskFolder GetFolder(string Path)
        {
            return new TaskFolder(StoreFolder(), "").GetFolder(Path);
        }

        internal static string StoreFolder()
        {
            string folder = Environment.GetEnvironmentVariable("LSC_TASKS_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(TaskSchedulerClass).Assembly.Location), "Tasks");
            }
            return folder;
        }
    }

    internal class TaskFolder : ITaskFolder
    {
        private readonly string directory;
        private readonly string path;

        internal TaskFolder(string directory, string path)
        {
            this.directory = directory;
            this.path = path;
        }

        public ITaskFolder GetFolder(string Path)
        {
            string dir = directory;
            string name = path;
            if (Path != null && Path.StartsWith("\\", StringComparison.Ordinal))
            {
                dir = TaskSchedulerClass.StoreFolder();
                name = "";
            }
            foreach (string segment in (Path ?? "").Split('\\').Where(s => s != ""))
            {
                dir = System.IO.Path.Combine(dir, segment);
                name += "\\" + segment;
            }
            if (!Directory.Exists(dir))
            {
                throw new FileNotFoundException("The system cannot find the file specified. (Exception from HRESULT: 0x80070002)", name);
            }
            return new TaskFolder(dir, name);
        }

        public ITaskFolder CreateFolder(string subFolderName, object sddl)
        {
            // An existing folder is reused without error and sddl is ignored; the scheduler's
            // CreateFolder fails when the folder already exists and applies the given security
            // descriptor.
            Directory.CreateDirectory(System.IO.Path.Combine(directory, subFolderName));
            return GetFolder(subFolderName);
        }

        public IRegisteredTask GetTask(string Path)
        {
            return new RegisteredTask(TaskFile(Path));
        }

        public void DeleteTask(string Name, int flags)
        {
            File.Delete(TaskFile(Name));
        }

        public IRegisteredTask RegisterTaskDefinition(string Path, ITaskDefinition pDefinition, int flags, object UserId, object password, _TASK_LOGON_TYPE LogonType, object sddl)
        {
            // Whatever flags, password and sddl are passed, the file is written or overwritten;
            // the scheduler fails TASK_CREATE for an existing task and TASK_UPDATE for a missing
            // one, and checks the account and password it is given.
            string file = System.IO.Path.Combine(directory, Path + ".xml");
            TaskDefinition definition = (TaskDefinition)pDefinition;
            XElement task = definition.ToXml();
            task.Element("Principal").Add(new XAttribute("UserId", Convert.ToString(UserId) ?? ""), new XAttribute("LogonType", (int)LogonType));
            task.Save(file);
            return new RegisteredTask(file);
        }

        private string TaskFile(string name)
        {
            string file = System.IO.Path.Combine(directory, name + ".xml");
            if (string.IsNullOrEmpty(name) || !File.Exists(file))
            {
                throw new FileNotFoundException("The system cannot find the file specified. (Exception from HRESULT: 0x80070002)", path + "\\" + name);
            }
            return file;
        }
    }

    /// <summary>
    /// A task read from its file. Enabled is always true; LastRunTime is the last Run (never run:
    /// 30 Nov 1999, as Windows reports); NextRunTime the next start of its triggers after now
    /// (none, or a logon trigger: 30 Dec 1899).
    /// </summary>
    internal class RegisteredTask : IRegisteredTask
    {
        private static readonly DateTime NeverRan = new DateTime(1999, 11, 30);
        private static readonly DateTime NoNextRun = new DateTime(1899, 12, 30);

        private readonly string file;

        internal RegisteredTask(string file)
        {
            this.file = file;
        }

        public bool Enabled
        {
            get { return true; }
        }

        public DateTime LastRunTime
        {
            get
            {
                XAttribute lastRun = XElement.Load(file).Attribute("LastRunTime");
                return lastRun == null ? NeverRan : DateTime.Parse(lastRun.Value, CultureInfo.InvariantCulture);
            }
        }

        public DateTime NextRunTime
        {
            get
            {
                DateTime now = DateTime.Now;
                DateTime next = DateTime.MaxValue;
                foreach (XElement trigger in XElement.Load(file).Element("Triggers").Elements("Trigger"))
                {
                    DateTime? run = NextRun(trigger, now);
                    if (run.HasValue && run.Value < next)
                    {
                        next = run.Value;
                    }
                }
                return next == DateTime.MaxValue ? NoNextRun : next;
            }
        }

        /// <summary>
        /// Records the run and starts each action's program with its arguments; a program that
        /// does not start is recorded as the task's last result, as the scheduler does.
        /// </summary>
        public void Run(object @params)
        {
            // params is ignored and the programs run as the current user; the scheduler puts the
            // given values into $(Arg0), $(Arg1) and so on in action arguments and runs the task
            // under its registered principal and run level.
            XElement task = XElement.Load(file);
            task.SetAttributeValue("LastRunTime", DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
            string result = "0";
            foreach (XElement exec in task.Element("Actions").Elements("Exec"))
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(((string)exec.Attribute("Path") ?? "").Trim('"'), (string)exec.Attribute("Arguments") ?? "");
                    startInfo.UseShellExecute = false;
                    Process.Start(startInfo);
                }
                catch (Exception e)
                {
                    result = e.Message;
                }
            }
            task.SetAttributeValue("LastTaskResult", result);
            task.Save(file);
        }

        private static DateTime? NextRun(XElement trigger, DateTime now)
        {
            _TASK_TRIGGER_TYPE2 type = (_TASK_TRIGGER_TYPE2)(int)trigger.Attribute("Type");
            // Only this exact form parses; a boundary with a time zone such as Z or +01:00, which
            // the scheduler accepts, throws FormatException here when NextRunTime is read.
            DateTime start = DateTime.ParseExact((string)trigger.Attribute("StartBoundary"), "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            switch (type)
            {
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME:
                    return start > now ? start : (DateTime?)null;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY:
                    return FirstDay(start, now, day => true);
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY:
                    int weeksInterval = Math.Max(1, (int)trigger.Attribute("WeeksInterval"));
                    int daysOfWeek = (int)trigger.Attribute("DaysOfWeek");
                    // Weeks run Sunday to Saturday, counted from the week of the start boundary.
                    DateTime firstWeek = start.Date.AddDays(-(int)start.DayOfWeek);
                    return FirstDay(start, now, day => ((day - firstWeek).Days / 7) % weeksInterval == 0 && (daysOfWeek & (1 << (int)day.DayOfWeek)) != 0);
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY:
                    int daysOfMonth = (int)trigger.Attribute("DaysOfMonth");
                    bool lastDay = (bool)trigger.Attribute("RunOnLastDayOfMonth");
                    return FirstDay(start, now, day => (daysOfMonth & (1 << (day.Day - 1))) != 0 || (lastDay && day.AddDays(1).Day == 1));
                default:
                    return null;
            }
        }

        /// <summary>
        /// The first day, at the start boundary's time of day, that is not before the start
        /// boundary, is after now and passes the test; looked for within eight years.
        /// </summary>
        private static DateTime? FirstDay(DateTime start, DateTime now, Func<DateTime, bool> test)
        {
            DateTime day = (start > now ? start : now).Date;
            for (int i = 0; i < 366 * 8; i++, day = day.AddDays(1))
            {
                DateTime run = day + start.TimeOfDay;
                if (run >= start && run > now && test(day))
                {
                    return run;
                }
            }
            return null;
        }
    }

    internal class TaskDefinition : ITaskDefinition
    {
        private readonly RegistrationInfo registrationInfo = new RegistrationInfo();
        private readonly Principal principal = new Principal();
        private readonly TaskSettings settings = new TaskSettings();
        private readonly TriggerCollection triggers = new TriggerCollection();
        private readonly ActionCollection actions = new ActionCollection();

        public IRegistrationInfo RegistrationInfo { get { return registrationInfo; } }
        public IPrincipal Principal { get { return principal; } }
        public ITaskSettings Settings { get { return settings; } }
        public ITriggerCollection Triggers { get { return triggers; } }
        public IActionCollection Actions { get { return actions; } }

        internal XElement ToXml()
        {
            return new XElement("Task",
                new XElement("RegistrationInfo", new XAttribute("Author", registrationInfo.Author ?? ""), new XAttribute("Description", registrationInfo.Description ?? "")),
                new XElement("Principal", new XAttribute("RunLevel", (int)principal.RunLevel)),
                new XElement("Settings",
                    new XAttribute("StartWhenAvailable", settings.StartWhenAvailable),
                    new XAttribute("MultipleInstances", (int)settings.MultipleInstances),
                    new XAttribute("DisallowStartIfOnBatteries", settings.DisallowStartIfOnBatteries)),
                new XElement("Triggers", triggers.Items.Select(t => t.ToXml())),
                new XElement("Actions", actions.Items.Select(a => new XElement("Exec",
                    new XAttribute("Id", a.Id ?? ""), new XAttribute("Path", a.Path ?? ""), new XAttribute("Arguments", a.Arguments ?? "")))));
        }
    }

    internal class RegistrationInfo : IRegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    internal class Principal : IPrincipal
    {
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    internal class TaskSettings : ITaskSettings
    {
        // The scheduler's defaults.
        private bool disallowStartIfOnBatteries = true;

        public bool StartWhenAvailable { get; set; }
        /// <summary>
        /// Starts as TASK_INSTANCES_PARALLEL (0), whereas a new task in the scheduler defaults to
        /// TASK_INSTANCES_IGNORE_NEW, a member this stub's enum does not declare.
        /// </summary>
        public _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
        public bool DisallowStartIfOnBatteries
        {
            get { return disallowStartIfOnBatteries; }
            set { disallowStartIfOnBatteries = value; }
        }
    }

    internal class TriggerCollection : ITriggerCollection
    {
        internal readonly List<Trigger> Items = new List<Trigger>();

        public ITrigger Create(_TASK_TRIGGER_TYPE2 Type)
        {
            Trigger trigger;
            switch (Type)
            {
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY:
                    trigger = new WeeklyTrigger();
                    break;
                case _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY:
                    trigger = new MonthlyTrigger();
                    break;
                default:
                    trigger = new Trigger();
                    break;
            }
            trigger.TriggerType = Type;
            Items.Add(trigger);
            return trigger;
        }
    }

    internal class Trigger : ITrigger
    {
        internal _TASK_TRIGGER_TYPE2 TriggerType;

        public _TASK_TRIGGER_TYPE2 Type { get { return TriggerType; } }
        public string Id { get; set; }
        public string StartBoundary { get; set; }

        internal virtual XElement ToXml()
        {
            return new XElement("Trigger", new XAttribute("Type", (int)TriggerType), new XAttribute("Id", Id ?? ""), new XAttribute("StartBoundary", StartBoundary ?? ""));
        }
    }

    internal class WeeklyTrigger : Trigger, IWeeklyTrigger
    {
        public short WeeksInterval { get; set; }
        public short DaysOfWeek { get; set; }

        internal override XElement ToXml()
        {
            XElement trigger = base.ToXml();
            trigger.Add(new XAttribute("WeeksInterval", WeeksInterval), new XAttribute("DaysOfWeek", DaysOfWeek));
            return trigger;
        }
    }

    internal class MonthlyTrigger : Trigger, IMonthlyTrigger
    {
        public int DaysOfMonth { get; set; }
        public bool RunOnLastDayOfMonth { get; set; }

        internal override XElement ToXml()
        {
            XElement trigger = base.ToXml();
            trigger.Add(new XAttribute("DaysOfMonth", DaysOfMonth), new XAttribute("RunOnLastDayOfMonth", RunOnLastDayOfMonth));
            return trigger;
        }
    }

    internal class ActionCollection : IActionCollection
    {
        internal readonly List<ExecAction> Items = new List<ExecAction>();

        public IAction Create(_TASK_ACTION_TYPE Type)
        {
            ExecAction action = new ExecAction();
            Items.Add(action);
            return action;
        }
    }

    internal class ExecAction : IExecAction
    {
        public string Id { get; set; }
        public _TASK_ACTION_TYPE Type { get { return _TASK_ACTION_TYPE.TASK_ACTION_EXEC; } }
        public string Path { get; set; }
        public string Arguments { get; set; }
    }
}
