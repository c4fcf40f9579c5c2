/*
 * Answers security-area requests by building a new InternetConnectionBusiness for each call and
 * returning its connection list or its connectivity result unchanged.
 */
using Business;
using Entity;
using System.Collections.Generic;

namespace LSCController
{
    /// <summary>
    /// Security area monitors: internet connection.
    /// </summary>
    public class SecurityController
    {
        public List<InternetConnection> GetInternetConnectionInformation()
        {
            return new InternetConnectionBusiness().GetInformation();
        }

        public List<Dictionary<string, string>> IsConnectedToInternet()
        {
            return new InternetConnectionBusiness().IsConnectedToInternet();
        }
    }
}
