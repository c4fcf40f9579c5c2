/*
 * Data-access contract for user settings: machine location, administrator rights, screen DPI and
 * high-contrast mode.
 */
namespace Business.DataAccess.Interfaces
{
    public interface IUserSettingsData : IData
    {
        int GetMachineCurrentLocation();
        bool IsUserAdministrator();
        float GetDPI();
        bool GetHighContrastConfig();
    }
}
