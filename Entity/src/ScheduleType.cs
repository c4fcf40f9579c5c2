namespace Entity
{
    /// <summary>
    /// ONCE is -1, the repeating frequencies run from 0 to 4 and ON_START (5) is the start-up trigger.
    /// </summary>
    public enum ScheduleFrequency : int { ONCE = -1, DAILY = 0, WEEKLY = 1, EVERY_TWO_WEEKS = 2, MONTHLY = 3, LAST_DAY = 4, ON_START = 5 };
    public enum ScheduleType : int { HARDWARESCAN = 0, SOFTWAREUPDATE = 1 };
}
