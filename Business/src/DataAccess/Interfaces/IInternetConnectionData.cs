/*
 * Data-access contract for network adapters, a machine-wide internet check and an
 * access-connection path.
 */
using System.Collections.Generic;
using Entity;

namespace Business.DataAccess.Interfaces
{
    public interface IInternetConnectionData : IData
    {
        List<InternetConnection> GetInternetConnections();
        bool IsConnectedToInternet();
        string GetAccessConnectionPath();
    }
}
