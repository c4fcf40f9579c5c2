/*
 * Wraps IInternetConnectionData for the business layer. GetInformation fetches the adapter list,
 * marks each entry as disabled by the administrator when IsValid fails, then masks each return
 * code. IsConnectedToInternet wraps the data layer's answer in a single dictionary row. The data
 * object comes from a constructor: either a new InternetConnectionData or one passed in.
 */
using System;
using System.Collections.Generic;
using Aspect;
using Business.DataAccess;
using Business.DataAccess.Interfaces;
using Entity;
using Entity.Attribute;

namespace Business
{
    /// <summary>
    /// Network adapters and the machine-wide internet check.
    /// </summary>
    [LogAspect]
    [CanExecute]
    public class InternetConnectionBusiness : Business<List<InternetConnection>, IInternetConnectionData>
    {
        private const string IS_CONNECTED_TO_INTERNET = "IsConnectedToInternet";

        public InternetConnectionBusiness()
        {
            // Sets the inherited dataAccess field directly; the other constructor hands the given
            // object to the base constructor instead.
            dataAccess = new InternetConnectionData();
        }

        public InternetConnectionBusiness(IInternetConnectionData data)
            : base(data)
        {
        }

        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.Security_ShowInternetConnection;
        }

        [CanExecute]
        public override List<InternetConnection> GetInformation()
        {
            List<InternetConnection> connections = GetInternetConnections();
            // IsValid is called once, before the loop, and its answer applies to every connection.
            bool valid = IsValid();
            foreach (InternetConnection connection in connections)
            {
                if (!valid)
                {
                    // The flag is OR-ed in, so any codes already set on the connection are kept.
                    connection.ReturnCode |= InternetConnection.InternetConnectionCodeEnum.DISABLED_BY_ADMINISTRATOR;
                }

                // Masking with Int32.MaxValue clears the INVALID bit.
                connection.ReturnCode &= (InternetConnection.InternetConnectionCodeEnum) Int32.MaxValue;
            }
            return connections;
        }

        public List<InternetConnection> GetInternetConnections()
        {
            return dataAccess.GetInternetConnections();
        }

        /// <summary>
        /// One row whose value is "True" or "False".
        /// </summary>
        public List<Dictionary<string, string>> IsConnectedToInternet()
        {
            var list = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
            properties.Add(IS_CONNECTED_TO_INTERNET, dataAccess.IsConnectedToInternet().ToString());
            list.Add(properties);
            return list;
        }
    }
}
