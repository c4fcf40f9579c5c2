/*
 * OS description, system directory and OS architecture as a CPUArchitectureEnum.
 */
namespace Entity
{
    public class MachineInfo
    {
        public string OSDescription { get; set; }
        public string SystemDirectory { get; set; }
        public CPUArchitectureEnum OSArchitecture { get; set; }
    }
}
