/*
 * Creates, runs, deletes and inspects Windows Task Scheduler tasks that launch helper executables,
 * and mirrors each recurring schedule into a settings.xml file. The CreateHWSchedule and
 * CreateTVSUSchedule overloads turn a frequency and a start date into a trigger type plus day
 * bitmasks. They then hand these to the long AddTask overload, which registers the task under
 * PathEvritraFolder and then calls SetParameterTask. SetParameterTask reads the new task's next
 * run time back through GetTaskInfo and writes it, with frequency, hour and day indexes, into the
 * config element. HWScanReschedule computes the next hardware-scan date, deletes the old task and
 * recreates it through the same path.
 */
using System;
using System.Collections.Generic;
using TaskScheduler;
using Entity;
using System.Globalization;
using System.IO;
using System.Xml;
using WindowsRegistry;

namespace TaskSchdlr
{
    public static class Task
    {
        /// <summary>
        /// Root folder of the scheduler; GetFolderTask always starts its walk here.
        /// </summary>
        public static string PathFolder = "\\";
        /// <summary>
        /// Folder into which every task in this class is registered, run from or deleted from,
        /// whatever Folder argument a caller passes.
        /// </summary>
        public static string PathEvritraFolder = @"\Lenovo\LSC";

        /// <summary>
        /// Passed as the Folder that SetParameterTask and GetTaskInfo use to read a task back. It
        /// holds the same path as PathEvritraFolder, so a task is read from the folder it was
        /// registered in; changing one without the other makes SetParameterTask look in the wrong
        /// folder.
        /// </summary>
        public static string PATH_FOLDER = @"\Lenovo\LSC";

        public static string TASK_FIRST_HW_SCAN = "CreateHardwareScanTask";

        public static string TASK_HW_SCAN = "LSCHardwareScan";

        /// <summary>
        /// Equals TASK_HW_SCAN plus "Postpone", which is the name CreateHWSchedule builds when
        /// isPostpone is true.
        /// </summary>
        public static string TASK_HW_SCAN_POSTPONE = "LSCHardwareScanPostpone";

        public static string TASK_BACKEND = "LSCTaskService";

        #region Start

        #region Add new Task

        /// <summary>
        /// Registers a task that runs Executable with no arguments on a weekly trigger repeating
        /// every two weeks, starting ten seconds from now. It is registered with no user and
        /// TASK_LOGON_NONE. Errors go to ErrorHandler and yield false.
        /// </summary>
        public static bool AddTask(string TaskName, string Executable)
        {
            try
            {
                TaskSchedulerClass scheduler = new TaskSchedulerClass();
                scheduler.Connect(null, null, null, null);
                ITaskDefinition task = scheduler.NewTask(0);
                task.RegistrationInfo.Author = "Evritra";
                task.RegistrationInfo.Description = TaskName;
                task.Principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;
                IWeeklyTrigger trigger = (IWeeklyTrigger)task.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY);
                trigger.WeeksInterval = 2;
                trigger.DaysOfWeek = 3;
                trigger.Id = "LscTrigger";
                // The scheduler expects a local timestamp in this fixed pattern; the en-US culture
                // keeps the digits and separators independent of the machine's culture.
                trigger.StartBoundary = DateTime.Now.AddSeconds(10).ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));

                IExecAction action = (IExecAction)task.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
                action.Id = "LscAction";
                action.Path = Executable;

                ITaskFolder tfolder = GetFolderTask(scheduler, PathEvritraFolder);
                // TASK_CREATE_OR_UPDATE replaces an existing task of the same name instead of
                // failing.
                tfolder.RegisterTaskDefinition(TaskName, task, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null, _TASK_LOGON_TYPE.TASK_LOGON_NONE, "");
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Schedules the first monthly hardware scan one month and one hour from now. The date is
        /// turned into an invariant-culture string here and parsed back by the string overload of
        /// CreateHWSchedule.
        /// </summary>
        public static void CreateFirstHWSchedule()
        {
            CreateHWSchedule(ScheduleFrequency.MONTHLY, DateTime.Now.AddMonths(1).AddHours(1).ToString(CultureInfo.InvariantCulture));
        }

        public static void CreateFirstTVSUSchedule(string keyPath)
        {
            // Start is midnight of today, written with the current culture; CreateTVSUSchedule
            // parses it with DateTime.Parse under that same culture.
            CreateTVSUSchedule(ScheduleFrequency.MONTHLY, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).ToString(), keyPath);
        }

        public static void CreateHWSchedule(ScheduleFrequency frequency, string startDate)
        {
            CreateHWSchedule(frequency, startDate, false);
        }

        public static void CreateHWSchedule(ScheduleFrequency frequency, DateTime startDate)
        {
            CreateHWSchedule(frequency, startDate, false, false);
        }

        public static void CreateHWSchedule(ScheduleFrequency frequency, string startDate, bool isPostpone)
        {
            // Util.ConvertToDateDefaultCulture returns a nullable date, and .Value throws
            // InvalidOperationException if the string could not be converted, before any task is
            // touched.
            CreateHWSchedule(frequency, Util.ConvertToDateDefaultCulture(startDate).Value, isPostpone, false);
        }

        /// <summary>
        /// Builds the hardware-scan task: it finds the install folder in the registry, picks a
        /// trigger type from frequency, derives the day bitmasks from startDate and registers the
        /// task through the long AddTask overload. With runOnLastDayOfMonth the monthly trigger
        /// ignores daysOfMonth.
        /// </summary>
        public static void CreateHWSchedule(ScheduleFrequency frequency, DateTime startDate, bool isPostpone, bool runOnLastDayOfMonth)
        {
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LSC.exe";
            string task = TASK_HW_SCAN;
            string triggerID = "triggerHWSchedule";
            bool enable = true;

            // A postponed scan is a separate task and trigger, so it does not overwrite the
            // regular scan.
            if (isPostpone)
            {
                task += "Postpone";
                triggerID += "Postpone";
            }

            int daysOfMonth = 1;
            short weeksInterval = 1;
            short daysOfWeek = 1;


            _TASK_TRIGGER_TYPE2 type;

            // The App Paths "Path" value is read from the 64-bit registry view first, then from
            // the 32-bit view if it is missing or empty.
            string LSCpath = RegistryClass64.GetRegKey64(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            if (string.IsNullOrEmpty(LSCpath))
            {
                LSCpath = RegistryClass64.GetRegKey32(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            }

            // Bit n-1 stands for day n of the month; start on the 15th gives 1 << 14 = 16384.
            daysOfMonth = 1 << (startDate.Day - 1);
            // Bit n follows DayOfWeek with Sunday = 0, so a Wednesday start gives 1 << 3 = 8.
            daysOfWeek = (short)(1 << (int)startDate.DayOfWeek);

            // ONCE becomes a one-time trigger and any unlisted frequency a logon trigger.
            // EVERY_TWO_WEEKS is a weekly trigger with an interval of 2.
            switch (frequency)
            {
                case ScheduleFrequency.ONCE:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME;
                    break;
                case ScheduleFrequency.DAILY:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY;
                    break;
                case ScheduleFrequency.WEEKLY:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY;
                    break;
                case ScheduleFrequency.EVERY_TWO_WEEKS:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY;
                    weeksInterval = 2;
                    break;
                case ScheduleFrequency.MONTHLY:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY;
                    break;
                default:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON;
                    break;
            }

            // A null registry value becomes "", leaving just "LSC.exe". The quotes keep an install
            // path with spaces as one path.
            string Executable = "\"" + Path.Combine(LSCpath ?? "", "LSC.exe") + "\"";

            // The enable flag is passed in the RunOnIdle position.
            AddTask(task, Executable, "-diag HWScan", type, triggerID, startDate, _TASK_ACTION_TYPE.TASK_ACTION_EXEC, weeksInterval, daysOfWeek, daysOfMonth, "actionHWSchedule", PATH_FOLDER, ScheduleType.HARDWARESCAN, frequency, enable, runOnLastDayOfMonth);
        }

        /// <summary>
        /// Same pattern as CreateHWSchedule for the update task, but with a caller-supplied install
        /// folder and no ONCE case. ONCE therefore falls to the logon trigger here, while AddTask
        /// still skips settings.xml for it.
        /// </summary>
        public static void CreateTVSUSchedule(ScheduleFrequency frequency, string startDateTime, string Keypath)
        {
            // DateTime.Parse uses the current culture and throws on an unparsable string; that
            // exception is not caught here.
            DateTime startBoundary = DateTime.Parse(startDateTime);

            _TASK_TRIGGER_TYPE2 type;

            short weeksInterval = 1;
            short daysOfWeek = 1;
            int daysOfMonth = 1;
            bool runOnIdle = false;

            switch (frequency)
            {
                case ScheduleFrequency.DAILY:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY;
                    break;
                case ScheduleFrequency.MONTHLY:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY;
                    break;
                case ScheduleFrequency.WEEKLY:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY;
                    break;
                case ScheduleFrequency.EVERY_TWO_WEEKS:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY;
                    weeksInterval = 2;
                    break;
                default:
                    type = _TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON;
                    break;
            }

            // Shifting the initial 1 gives the same masks as in CreateHWSchedule: the start's
            // weekday bit and its day-of-month bit.
            daysOfWeek <<= (int)startBoundary.DayOfWeek;
            daysOfMonth <<= startBoundary.Day - 1;

            // Path.Combine throws if Keypath is null.
            string Executable = "\"" + Path.Combine(Keypath, "tvsu.exe") + "\"";

            AddTask("TVSUSoftwareUpdate", Executable, "/CM -search C -action LIST", type, "triggerTVSUSchedule", startBoundary, _TASK_ACTION_TYPE.TASK_ACTION_EXEC, weeksInterval, daysOfWeek, daysOfMonth, "actionTVSUSchedule", PATH_FOLDER, ScheduleType.SOFTWAREUPDATE, frequency, runOnIdle, false);
        }

        /// <summary>
        /// Core registration: builds a definition with highest run level, one trigger and one exec
        /// action. It registers the definition for the users group in PathEvritraFolder, then
        /// records recurring schedules in settings.xml. Any exception is logged through Logger and
        /// returns false; failures inside SetParameterTask are handled there and do not change the
        /// result.
        /// </summary>
        public static bool AddTask(string TaskName, string Executable, string Arguments, _TASK_TRIGGER_TYPE2 triggerType, string triggerId, DateTime startBoundary, _TASK_ACTION_TYPE actionType, short weeksInterval, short daysOfWeek, int daysOfMonth, string actionId, String Folder, ScheduleType Type, ScheduleFrequency Frequency, bool RunOnIdle, bool runOnLastDayOfMonth)
        {
            try
            {
                TaskSchedulerClass scheduler = new TaskSchedulerClass();
                scheduler.Connect(null, null, null, null);

                ITaskDefinition task = scheduler.NewTask(0);

                task.RegistrationInfo.Author = "EvritraSolutionCenter";
                task.RegistrationInfo.Description = TaskName;
                task.Principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;
                // Lets the scheduler start a run that was missed, for example while the machine
                // was off, as soon as it can.
                task.Settings.StartWhenAvailable = true;
                // A new run may start while an earlier run of the same task is still going.
                task.Settings.MultipleInstances = _TASK_INSTANCES_POLICY.TASK_INSTANCES_PARALLEL;

                ITrigger trigger = task.Triggers.Create(triggerType);
                trigger.Id = triggerId;
                // The pattern carries no zone offset, so the scheduler reads it as local time.
                trigger.StartBoundary = startBoundary.ToString("yyyy-MM-ddTHH:mm:ss", new CultureInfo("en-US"));

                IExecAction action = (IExecAction)task.Actions.Create(actionType);
                action.Id = actionId;
                action.Path = Executable;
                action.Arguments = Arguments;

                // The bitmask arguments only apply to the matching trigger kind; daily, time and
                // logon triggers use only StartBoundary. A weekly interval or mask of zero or less
                // is replaced by 1.
                if (trigger is IWeeklyTrigger)
                {
                    if (weeksInterval <= 0)
                        weeksInterval = 1;
                    if (daysOfWeek <= 0)
                        daysOfWeek = 1;
                    ((IWeeklyTrigger)trigger).WeeksInterval = weeksInterval;
                    ((IWeeklyTrigger)trigger).DaysOfWeek = daysOfWeek;
                }

                // RunOnLastDayOfMonth and DaysOfMonth are exclusive choices: the last-day flag
                // wins and the bitmask is not set.
                if (trigger is IMonthlyTrigger)
                {
                    if (runOnLastDayOfMonth)
                    {
                        ((IMonthlyTrigger)trigger).RunOnLastDayOfMonth = true;
                    }
                    else
                    {
                        ((IMonthlyTrigger)trigger).DaysOfMonth = daysOfMonth;
                    }
                }

                task.Settings.DisallowStartIfOnBatteries = false;

                ITaskFolder tfolder = GetFolderTask(scheduler, PathEvritraFolder);
                // TASK_LOGON_GROUP with the users group name lets the task run for members of that
                // group rather than one account.
                tfolder.RegisterTaskDefinition(TaskName, task, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, Util.GetUsersGroupName(), null, _TASK_LOGON_TYPE.TASK_LOGON_GROUP, "");

                // Only recurring schedules are mirrored into settings.xml. A one-shot task (ONCE)
                // leaves the file untouched.
                if (Frequency != ScheduleFrequency.ONCE)
                {
                    // This runs after registration because SetParameterTask reads the next run
                    // time of the just-registered task.
                    SetParameterTask(Folder, TaskName, Frequency, Type, startBoundary);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.getInstance().error(ex);
                return false;
            }
        }

        /// <summary>
        /// Walks folderName one segment at a time from the root, creating each folder that is
        /// missing, and returns the deepest folder reached. For "\A\B" the segments are "", "A" and
        /// "B"; the empty one is skipped.
        /// </summary>
        public static ITaskFolder GetFolderTask(TaskSchedulerClass scheduler, String folderName)
        {


            ITaskFolder taskFolder = scheduler.GetFolder(PathFolder);
            string currentPath = "";
            foreach (var segment in folderName.Split('\\'))
            {
                try
                {
                    if (segment != "")
                    {
                        // A missing folder surfaces from GetFolder as FileNotFoundException, which
                        // the handler below turns into a create.
                        taskFolder = taskFolder.GetFolder(segment);
                        currentPath = currentPath + @"\" + segment;
                    }

                }
                catch (FileNotFoundException)
                {
                    // The folder is created under the path walked so far and then fetched by its
                    // full path, so the next segment is looked up inside it.
                    taskFolder = scheduler.GetFolder(currentPath).CreateFolder(segment, null);
                    currentPath = currentPath + @"\" + segment;
                    taskFolder = scheduler.GetFolder(currentPath);
                }
                catch
                {
                }


            }
            // Errors other than a missing folder are swallowed, so the result can be a folder
            // higher up than folderName.
            return taskFolder;
        }

        #endregion




        #endregion




        /// <summary>
        /// Returns the quoted path of LSC.exe in the install folder found through the same 64-bit
        /// then 32-bit App Paths lookup used above.
        /// </summary>
        private static string GetLSCPath()
        {
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LSC.exe";
            string LSCpath = RegistryClass64.GetRegKey64(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            if (string.IsNullOrEmpty(LSCpath))
            {
                LSCpath = RegistryClass64.GetRegKey32(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            }
            return "\"" + Path.Combine(LSCpath ?? "", "LSC.exe") + "\"";
        }



        /// <summary>
        /// Same lookup, but resolves App\LSCService.exe under the install folder.
        /// </summary>
        private static string GetLSCPathBackEndOnly()
        {
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LSC.exe";
            string LSCpath = RegistryClass64.GetRegKey64(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            if (string.IsNullOrEmpty(LSCpath))
            {
                LSCpath = RegistryClass64.GetRegKey32(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            }
            return "\"" + Path.Combine(LSCpath ?? "", @"App\LSCService.exe") + "\"";

        }



        /// <summary>
        /// Same lookup and result as GetLSCPathBackEndOnly: the quoted path of App\LSCService.exe.
        /// </summary>
        private static string GetAppPath()
        {
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LSC.exe";
            string LSCpath = RegistryClass64.GetRegKey64(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            if (string.IsNullOrEmpty(LSCpath))
            {
                LSCpath = RegistryClass64.GetRegKey32(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            }
            return "\"" + Path.Combine(LSCpath ?? "", @"App\LSCService.exe") + "\"";
        }

        /// <summary>
        /// Same lookup, resolving App\LSCScheduler.exe.
        /// </summary>
        private static string GetLSCSchedulerPath()
        {
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LSC.exe";
            string LSCpath = RegistryClass64.GetRegKey64(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            if (string.IsNullOrEmpty(LSCpath))
            {
                LSCpath = RegistryClass64.GetRegKey32(RegistryClass64.HKEY_LOCAL_MACHINE, key, "Path");
            }
            return "\"" + Path.Combine(LSCpath ?? "", @"App\LSCScheduler.exe") + "\"";
        }

        /// <summary>
        /// Starts a registered task from PathEvritraFolder at once, outside its trigger. Any
        /// failure, including an unknown name, returns false with nothing logged.
        /// </summary>
        public static bool RunTask(String TaskName)
        {
            try
            {
                TaskSchedulerClass scheduler = new TaskSchedulerClass();
                scheduler.Connect(null, null, null, null);

                ITaskFolder tfolder = GetFolderTask(scheduler, PathEvritraFolder);

                IRegisteredTask registeredTask = tfolder.GetTask(TaskName);
                // Null means the run gets no parameters.
                registeredTask.Run(null);

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Always acts on PathEvritraFolder. The Folder argument is not read.
        /// </summary>
        public static bool RemoveTask(String TaskName, string Folder)
        {
            try
            {
                TaskSchedulerClass scheduler = new TaskSchedulerClass();
                scheduler.Connect(null, null, null, null);
                ITaskFolder tfolder = GetFolderTask(scheduler, PathEvritraFolder);
                // A missing task makes DeleteTask throw, which returns false here.
                tfolder.DeleteTask(TaskName, 0);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns Enabled, NextRunTime and LastRunTime as strings. It is empty when GetTaskInfo
        /// returns null, which happens when the task or folder cannot be read, and it holds a
        /// single ERROR entry with the message if building it fails.
        /// </summary>
        public static Dictionary<String, String> GetTaskInformation(String Folder, String TaskName)
        {
            Dictionary<String, String> ret = new Dictionary<string, string>();

            try
            {
                TaskInfo taskInfo = GetTaskInfo(Folder, TaskName);

                if (taskInfo != null)
                {
                    ret.Add("Enabled", taskInfo.Enabled);
                    ret.Add("NextRunTime", taskInfo.NextRunTime);
                    ret.Add("LastRunTime", taskInfo.LastRunTime);
                }

                return ret;
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
                ret.Add("ERROR", ex.Message);
                return ret;
            }
        }

        /// <summary>
        /// Reads a task from the given folder and formats its state. Enabled is the bool's text
        /// ("True" or "False"), and the times use en-US "MM/dd/yyyy HH:mm:ss". Failures go to
        /// ErrorHandler and return null.
        /// </summary>
        public static TaskInfo GetTaskInfo(String Folder, String TaskName)
        {
            try
            {
                TaskInfo taskInfo = new TaskInfo();

                TaskSchedulerClass scheduler = new TaskSchedulerClass();
                scheduler.Connect(null, null, null, null);

                ITaskFolder tfolder = GetFolderTask(scheduler, Folder);
                IRegisteredTask registeredTask = tfolder.GetTask(TaskName);

                CultureInfo culture = new CultureInfo("en-US");

                taskInfo.Enabled = registeredTask.Enabled.ToString();
                taskInfo.LastRunTime = registeredTask.LastRunTime.ToString("MM/dd/yyyy HH:mm:ss", culture);
                taskInfo.NextRunTime = registeredTask.NextRunTime.ToString("MM/dd/yyyy HH:mm:ss", culture);

                return taskInfo;
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the schedule of one task into the config element of settings.xml and returns the
        /// task information it read first. The Type decides the element names; any element that is
        /// missing throws and lands in the catch. The caught path still returns the dictionary,
        /// with the three values emptied.
        /// </summary>
        public static Dictionary<String, String> SetParameterTask(String Folder, String TaskName, ScheduleFrequency frequency, ScheduleType Type, DateTime Date)
        {
            Dictionary<String, String> tareaProgramada = new Dictionary<String, String>();
            String XMLENABLED, XMLDATE, XMLTIME, XMLDAY, XMLDAYOFWEEK, XMLFREQUENCYINDEX;

            try
            {
                // Read first, so the next run time reflects the task as the scheduler now holds
                // it.
                tareaProgramada = GetTaskInformation(Folder, TaskName);

                String XMLNEXTRUN = String.Empty;
                XMLENABLED = String.Empty;
                XMLDATE = String.Empty;
                XMLFREQUENCYINDEX = String.Empty;
                XMLTIME = String.Empty;
                XMLDAY = String.Empty;
                XMLDAYOFWEEK = String.Empty;

                switch (Type)
                {
                    case ScheduleType.HARDWARESCAN:
                        XMLNEXTRUN = "HardwareCheckScheduleNextRun";
                        XMLENABLED = "HardwareCheckScheduleEnabled";
                        XMLFREQUENCYINDEX = "HardwareCheckScheduleFrequencyIndex";
                        XMLTIME = "HardwareCheckScheduleTimeIndex";
                        XMLDAY = "HardwareCheckScheduleDayIndex";
                        XMLDAYOFWEEK = "HardwareCheckScheduleDayOfWeekIndex";
                        break;

                    case ScheduleType.SOFTWAREUPDATE:
                        XMLNEXTRUN = "UpdateScheduleNextRun";
                        XMLENABLED = "UpdateScheduleEnabled";
                        XMLFREQUENCYINDEX = "UpdateScheduleFrequencyIndex";
                        XMLTIME = "UpdateScheduleTimeIndex";
                        XMLDAY = "UpdateScheduleDayIndex";
                        XMLDAYOFWEEK = "UpdateScheduleDayOfWeekIndex";
                        break;
                }

                XmlDocument settings = new XmlDocument();
                // The file is loaded and saved whole from Util.ProgramDataLSCPath; a missing file
                // throws and nothing is written.
                settings.Load(Path.Combine(Util.ProgramDataLSCPath, "settings.xml"));

                if (tareaProgramada.ContainsKey("NextRunTime"))
                {
                    // The en-US text from GetTaskInfo matches the invariant culture's month-first
                    // pattern, so it parses here and is stored back in invariant form. If no
                    // NextRunTime was read, the element keeps its old value.
                    settings["config"][XMLNEXTRUN].InnerText = Convert.ToDateTime(Util.GetValue(tareaProgramada["NextRunTime"]), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                }
                // Enabled is written as "1" even when the task info said otherwise.
                settings["config"][XMLENABLED].InnerText = "1";
                settings["config"][XMLFREQUENCYINDEX].InnerText = GetFrequencyIndex(frequency, Type);
                // Time index is the start hour, 0 to 23.
                settings["config"][XMLTIME].InnerText = Date.Hour.ToString();
                // Day-of-week index follows DayOfWeek, with Sunday = 0.
                settings["config"][XMLDAYOFWEEK].InnerText = Convert.ToInt32(Date.DayOfWeek).ToString();
                // Day index is zero-based: a start on the 15th is stored as "14", and
                // HWScanReschedule adds the 1 back.
                settings["config"][XMLDAY].InnerText = (Date.Day - 1).ToString();
                settings.Save(Path.Combine(Util.ProgramDataLSCPath, "settings.xml"));

                return tareaProgramada;
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
                // Indexer assignment adds or replaces, so these three keys always exist in the
                // returned dictionary, even after an ERROR entry.
                tareaProgramada["Enabled"] = String.Empty;
                tareaProgramada["LastRunTime"] = String.Empty;
                tareaProgramada["NextRunTime"] = String.Empty;
                return tareaProgramada;
            }
        }

        /// <summary>
        /// Returns the position of frequency in the list for its schedule type, as text. A
        /// frequency not in the list gives "-1", for example DAILY for SOFTWAREUPDATE. A type with
        /// no list gives "0".
        /// </summary>
        public static string GetFrequencyIndex(ScheduleFrequency frequency, ScheduleType type)
        {
            int ret = 0;

            ScheduleFrequency[] values = null;

            if (type == ScheduleType.HARDWARESCAN)
            {
                // The order here defines the stored index: DAILY=0, WEEKLY=1, EVERY_TWO_WEEKS=2, MONTHLY=3.
                values = new ScheduleFrequency[] {
                    ScheduleFrequency.DAILY,
                    ScheduleFrequency.WEEKLY,
                    ScheduleFrequency.EVERY_TWO_WEEKS,
                    ScheduleFrequency.MONTHLY
                };
            }
            else if (type == ScheduleType.SOFTWAREUPDATE)
            {
                // Update checks only offer two choices, so EVERY_TWO_WEEKS is 0 and MONTHLY is 1.
                values = new ScheduleFrequency[] {
                    ScheduleFrequency.EVERY_TWO_WEEKS,
                    ScheduleFrequency.MONTHLY
                };
            }

            if (values != null)
                ret = Array.IndexOf(values, frequency);

            return ret.ToString();
        }

        /// <summary>
        /// Moves the hardware scan to its next date from currentDate and the stored frequency code.
        /// It then deletes and recreates the task and records the new date, code and enabled flag
        /// in settings.xml. Codes 0, 1 and 2 add 1, 7 or 14 days; 3 moves to the stored day of the
        /// next month; 4 uses the last day of a month. Any other code leaves the date unchanged.
        /// </summary>
        public static void HWScanReschedule(DateTime currentDate, int frequency)
        {
            XmlDocument appSettings = new XmlDocument();
            appSettings.Load(Path.Combine(Util.ProgramDataLSCPath, "settings.xml"));
            Logger.getInstance().info("Current HW scan Date: ", currentDate);
            if (frequency == 0)
            {
                currentDate = currentDate.AddDays(1);
            }
            else if (frequency == 1)
            {
                currentDate = currentDate.AddDays(7);
            }
            else if (frequency == 2)
            {
                currentDate = currentDate.AddDays(14);
            }
            else if (frequency == 3)
            {
                // Zero-based day index written by SetParameterTask. A missing element or
                // non-numeric text throws, and this method has no handler.
                String selectedDate = appSettings["config"]["HardwareCheckScheduleDayIndex"].InnerText;

                int selectedDateInt = Convert.ToInt32(selectedDate) + 1;
                DateTime firstOfThisMonth = new DateTime(currentDate.Year, currentDate.Month, 1, currentDate.Hour, currentDate.Minute, currentDate.Second);
                DateTime firstOfNextMonth = firstOfThisMonth.AddMonths(1);
                DateTime firstOfMonthAfter = firstOfNextMonth.AddMonths(1);
                DateTime lastOfNextMonth = firstOfMonthAfter.AddDays(-1);
                int daysInMonth = lastOfNextMonth.Day;

                // If the next month is too short for the chosen day, whole months are skipped
                // until one fits. A stored index of 30 (the 31st) from a January date skips
                // February and lands in March.
                while (selectedDateInt > daysInMonth)
                {
                    firstOfNextMonth = firstOfNextMonth.AddMonths(1);
                    firstOfMonthAfter = firstOfNextMonth.AddMonths(1);
                    lastOfNextMonth = firstOfMonthAfter.AddDays(-1);
                    daysInMonth = lastOfNextMonth.Day;
                }

                // The time of day comes from currentDate, carried through firstOfThisMonth.
                currentDate = new DateTime(firstOfNextMonth.Year, firstOfNextMonth.Month, selectedDateInt, firstOfNextMonth.Hour, firstOfNextMonth.Minute, firstOfNextMonth.Second);
            }
            else if (frequency == 4)
            {
                // This is the last day of currentDate's own month at midnight; the hour and minute
                // of currentDate are dropped.
                DateTime firstOfMonth = new DateTime(currentDate.Year, currentDate.Month, 1);
                DateTime firstOfNextMonth = firstOfMonth.AddMonths(1);
                DateTime lastOfThatMonth = firstOfNextMonth.AddDays(-1);
                currentDate = lastOfThatMonth;

            }
            Logger.getInstance().info("Next HW scan Date: ", currentDate);
            // The old task is removed first; if removal fails, it returns false, which is ignored,
            // and the registration below replaces any task of the same name anyway.
            RemoveTask(TASK_HW_SCAN, PathEvritraFolder);
            // The int cast relies on the frequency codes 0 to 3 lining up with Day, Week, Biweek
            // and Month, the same order GetFrequencyIndex uses for hardware scans; code 4 is a
            // monthly task run on the last day of the month.
            if (frequency == 4)
            {
                CreateHWSchedule(ScheduleFrequency.MONTHLY, currentDate, false, true);
            }
            else
            {
                // The date goes through an invariant-culture string and is parsed back by the
                // string overload of CreateHWSchedule.
                CreateHWSchedule((ScheduleFrequency)frequency, currentDate.ToString(CultureInfo.InvariantCulture));
            }

            // Records the computed date, not the next run time read back from the scheduler.
            appSettings["config"]["HardwareCheckScheduleNextRun"].InnerText = Convert.ToString(currentDate, CultureInfo.InvariantCulture);
            // The raw code is stored, so code 4 is written as "4"; code 3 and below match the
            // indexes GetFrequencyIndex produces.
            appSettings["config"]["HardwareCheckScheduleFrequencyIndex"].InnerText = Convert.ToString(frequency);
            appSettings["config"]["HardwareCheckScheduleEnabled"].InnerText = "1";
            appSettings.Save(Path.Combine(Util.ProgramDataLSCPath, "settings.xml"));
        }

        public static string GetDayIndex(DateTime Date)
        {
            return "";
        }

        public static string GetDayOfWeekIndex()
        {
            return "";
        }
    }
}
