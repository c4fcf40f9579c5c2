/*
 * String labels for chassis kinds; the stored value for NOTEBOOK is "Portable".
 */
namespace Entity
{
    public static class ChassisTypeEnum
    {
        public const string DESKTOP = "Desktop";
        public const string NOTEBOOK = "Portable";
        public const string OLD_EVRITRA = "OldEvritra";
    }
}
