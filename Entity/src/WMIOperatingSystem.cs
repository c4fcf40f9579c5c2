/*
 * Holds an operating system's caption and system directory as strings.
 */
namespace Entity
{
    public class WMIOperatingSystem
    {
        public string Caption { get; set; }
        public string SystemDirectory { get; set; }
    }
}
