/*
 * Data-access contract that returns the machine's Device Manager entries as a list.
 */
using System.Collections.Generic;
using Entity;

namespace Business.DataAccess.Interfaces
{
    public interface IDeviceManagerData : IData
    {
        List<DeviceManagerInfo> GetDeviceManager();
    }
}
