using System.Collections.Generic;
using Business.DataAccess;
using Business.DataAccess.Interfaces;

namespace Business.SystemInfo {
    /// <summary>
    /// Class use to get the information of the networkcard
    /// </summary>
    public class NetworkCard {
        /// <summary>
        /// Get NetworkCard
        /// </summary>
        /// <returns>return a list of networkcard</returns>
        public static List<Dictionary<string, string>> GetNetworkCard() {
            IInternetConnectionData internetConnectionData = new InternetConnectionData();
            // Converts the connection data into the same name/value record list that the other
            // SystemInfo classes return.
            return Util.ConvertToListDictionary(internetConnectionData.GetInternetConnections());
        }
    }
}
