/*
 * Data-access contract that fills SoftwareUpdatesInfo with Windows Update state and the
 * software-update tool's state.
 */
using Entity;

namespace Business.DataAccess.Interfaces
{
    public interface ISoftwareUpdateData : IData
    {
        SoftwareUpdatesInfo GetWindowsUpdateInformation();
        SoftwareUpdatesInfo GetTVSUInformation(SoftwareUpdatesInfo info);
    }
}
