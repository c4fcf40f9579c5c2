/*
 * Lowercase keys for the top-level menu sections: home, dashboard, system, support, checkup,
 * security and settings.
 */
namespace Entity
{
    public static class MenuType
    {
        public const string HOME = "home";
        public const string DASHBOARD = "dashboard";
        public const string SYSTEM = "system";
        public const string SUPPORT = "support";
        public const string CHECKUP = "checkup";
        public const string SECURITY = "security";
        public const string SETTINGS = "settings";
    }
}
