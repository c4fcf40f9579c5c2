/*
 * Data-access contract that returns a recovery string for a given logical-disk partition.
 */
using Entity;

namespace Business.DataAccess.Interfaces
{
    public interface IRecoveryMediaData : IData
    {
        string getThinkFamilyRecovery(LogicalDiskInfo QPartition);
    }
}
