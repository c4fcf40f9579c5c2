/*
 * Holds maximum capacity and memory devices as strings, not as numbers or lists.
 */
namespace Entity
{
	public class PhysicalMemoryArrayInfo
	{
		public string MaxCapacity { get; set; }
		public string MemoryDevices { get; set; }
	}
}
