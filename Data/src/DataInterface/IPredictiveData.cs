using System;
using System.Xml;

namespace DataInterface
{
    public interface IPredictiveData
    {
        /// <summary>
        /// Fetches the remote product list; a non-null date is sent as If-Modified-Since. An HTTP
        /// failure throws Entity.HttpRequestException with its status code.
        /// </summary>
        XmlDocument GetRemoteProductList(DateTime? requestDate);
        string ReadPredictiveLog();
        string ReadPredictiveDataLog();
    }
}
