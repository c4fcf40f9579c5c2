/*
 * Holds one processor's identity and counts, all kept as strings, including core and logical
 * processor counts.
 */
namespace Entity
{
    public class CPUInfo
    {
        public string DeviceID { get; set; }
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string Core { get; set; }
        public string NumberOfLogicalProcessors { get; set; }
        public string ERRO { get; set; }
    }
}
