// Stands in for the TaskScheduler interop of the Windows Task Scheduler (tlbimp of taskschd.dll): the interfaces and enums Task.cs uses.
namespace TaskScheduler
{
    /// <summary>
    /// Declares only five members of the scheduler's trigger type enum, with the same values;
    /// event, idle, boot, registration and other trigger types are absent here.
    /// </summary>
    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_TIME = 1,
        TASK_TRIGGER_DAILY = 2,
        TASK_TRIGGER_WEEKLY = 3,
        TASK_TRIGGER_MONTHLY = 4,
        TASK_TRIGGER_LOGON = 9
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0
    }

    public enum _TASK_CREATION
    {
        TASK_CREATE_OR_UPDATE = 6
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_NONE = 0,
        TASK_LOGON_GROUP = 4
    }

    public enum _TASK_RUNLEVEL
    {
        TASK_RUNLEVEL_LUA = 0,
        TASK_RUNLEVEL_HIGHEST = 1
    }

    public enum _TASK_INSTANCES_POLICY
    {
        TASK_INSTANCES_PARALLEL = 0
    }

    public interface IRegistrationInfo
    {
        string Author { get; set; }
        string Description { get; set; }
    }

    public interface IPrincipal
    {
        _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public interface ITaskSettings
    {
        bool StartWhenAvailable { get; set; }
        _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
        bool DisallowStartIfOnBatteries { get; set; }
    }

    public interface ITrigger
    {
        _TASK_TRIGGER_TYPE2 Type { get; }
        string Id { get; set; }
        string StartBoundary { get; set; }
    }

    public interface IWeeklyTrigger : ITrigger
    {
        short WeeksInterval { get; set; }
        short DaysOfWeek { get; set; }
    }

    public interface IMonthlyTrigger : ITrigger
    {
        int DaysOfMonth { get; set; }
        bool RunOnLastDayOfMonth { get; set; }
    }

    public interface ITriggerCollection
    {
        ITrigger Create(_TASK_TRIGGER_TYPE2 Type);
    }

    public interface IAction
    {
        string Id { get; set; }
        _TASK_ACTION_TYPE Type { get; }
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
        string Arguments { get; set; }
    }

    public interface IActionCollection
    {
        IAction Create(_TASK_ACTION_TYPE Type);
    }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; }
        IPrincipal Principal { get; }
        ITaskSettings Settings { get; }
        ITriggerCollection Triggers { get; }
        IActionCollection Actions { get; }
    }

    public interface IRegisteredTask
    {
        bool Enabled { get; }
        System.DateTime LastRunTime { get; }
        System.DateTime NextRunTime { get; }
        /// <summary>
        /// Returns nothing here; the interop's Run returns the IRunningTask it starts.
        /// </summary>
        void Run(object @params);
    }

    public interface ITaskFolder
    {
        ITaskFolder GetFolder(string Path);
        ITaskFolder CreateFolder(string subFolderName, object sddl);
        IRegisteredTask GetTask(string Path);
        void DeleteTask(string Name, int flags);
        IRegisteredTask RegisterTaskDefinition(string Path, ITaskDefinition pDefinition, int flags, object UserId, object password, _TASK_LOGON_TYPE LogonType, object sddl);
    }
}
