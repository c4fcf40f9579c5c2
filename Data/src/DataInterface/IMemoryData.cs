/*
 * Declares one read: the machine's physical memory arrays as entities.
 */
using System.Collections.Generic;
using Entity;

namespace DataInterface
{
    public interface IMemoryData
    {
        IEnumerable<PhysicalMemoryArrayInfo> GetPhysicalMemoryArrays();
    }
}
