/*
 * Token strings naming diagnostic areas: memory, storage and wireless.
 */
namespace Entity
{
    public static class DiagTokenEnum
    {
        public const string MEMORY = "Memory";
        public const string STORAGE = "Storage";
        public const string WIRELESS = "Wireless";
    }
}
