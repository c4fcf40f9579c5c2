/*
 * Data-access contract for enterprise settings: flags that may come from policy, registry values,
 * custom menu info, combined custom flags and the application name.
 */
using Entity;

namespace Business.DataAccess.Interfaces
{
    public interface ILargeEnterpriseData : IData
    {
        string ReadFlag(string flagName, out bool isPolicy);
        string GetRegValue(bool isPolicy, string path, string flagName);
        CustomMenuInfo GetCustomMenuInfo(string customFolderPath);
        long GetCustomFlags(LargeEnterpriseInfo info, ref bool hasLERegistry);
        string GetApplicationName();
    }
}
