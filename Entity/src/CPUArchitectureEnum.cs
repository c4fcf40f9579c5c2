/*
 * Operating system bitness: 32-bit is 0 and 64-bit is 1.
 */
namespace Entity
{
    public enum CPUArchitectureEnum { OS_32_Bits = 0, OS_64_Bits = 1 };
}
