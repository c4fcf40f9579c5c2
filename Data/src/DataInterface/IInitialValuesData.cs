/*
 * Declares five string reads: the EULA path, two UI cultures, the BIOS version and product info.
 */
namespace DataInterface
{
    public interface IInitialValuesData
    {
        string GetEULAPath();
        string GetCurrentUICulture();
        string GetInstalledUICulture();
        string GetBIOSVersion();
        string GetProductInfo();
    }
}
