/*
 * Reminder choices run in consecutive integers from ALWAYS at -1 to NEVER at 5.
 */
namespace Entity
{
    public static class AlertRemindMeEnum
    {
        public const int ALWAYS = -1;
        public const int TOMORROW = 0;
        public const int TWO_DAYS = 1;
        public const int FIVE_DAYS = 2;
        public const int WEEK = 3;
        public const int MONTH = 4;
        public const int NEVER = 5;
    }
}
