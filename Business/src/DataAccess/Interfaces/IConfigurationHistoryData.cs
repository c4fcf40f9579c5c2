/*
 * Data-access contract reporting whether System Restore is disabled.
 */
namespace Business.DataAccess.Interfaces
{
    public interface IConfigurationHistoryData : IData
    {
        bool IsSystemRestoreDisabled();
    }
}
