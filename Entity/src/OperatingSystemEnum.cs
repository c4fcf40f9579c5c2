/*
 * String labels for three Windows versions: Win8, Win7 and XP.
 */
namespace Entity
{
    public static class OperatingSystemEnum
    {
        public const string Win8 = "Win8";
        public const string Win7 = "Win7";
        public const string XP = "XP";
    }
}
