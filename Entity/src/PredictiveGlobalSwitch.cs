/*
 * Switch states stored as the digit strings "0", "1" and "2", not as integers.
 */
namespace Entity
{
    public static class PredictiveGlobalSwitch
    {
        public const string HIDE = "0";
        public const string SHOW = "1";
        public const string SHOW_RESTRICTED = "2";  
    }
}
