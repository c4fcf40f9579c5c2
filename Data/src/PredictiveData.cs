using System;
using System.IO;
using System.Net;
using System.Xml;
using DataInterface;
using Entity;

namespace Data
{
    public class PredictiveData : IPredictiveData
    {
        /// <summary>
        /// settings.xml element holding the address of the predictive product list.
        /// </summary>
        public const string SERVER_URL_SETTING = "PredictiveServerUrl";
        public const string PREDICTIVE_LOG_FILENAME = "predictive.log";
        public const string PREDICTIVE_DATA_LOG_FILENAME = "predictiveData.log";

        /// <summary>
        /// GETs the product list from the address in settings.xml, conditional on the date given.
        /// A response other than 200 throws HttpRequestException with its status code (304 when
        /// the list has not changed since that date, 404 when there is none); a failure without a
        /// response (no address, no server) throws as it is.
        /// </summary>
        public XmlDocument GetRemoteProductList(DateTime? requestDate)
        {
            XmlElement urlSetting = new SettingsData().GetSettingsXml()["config"][SERVER_URL_SETTING];
            string url = urlSetting == null ? "" : urlSetting.InnerText.Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            if (requestDate.HasValue)
            {
                request.IfModifiedSince = requestDate.Value;
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new HttpRequestException((int)response.StatusCode);
                    }

                    XmlDocument productList = new XmlDocument();
                    productList.XmlResolver = null;
                    using (Stream stream = response.GetResponseStream())
                    {
                        productList.Load(stream);
                    }
                    return productList;
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
                using (response)
                {
                    throw new HttpRequestException((int)response.StatusCode, e);
                }
            }
        }

        /// <summary>
        /// The device list the diagnostics CLI writes for "-Mpredictive -Tsmarttool"; null when it
        /// has written none.
        /// </summary>
        public string ReadPredictiveLog()
        {
            return ReadLog(PREDICTIVE_LOG_FILENAME);
        }

        /// <summary>
        /// The detailed SMART data the same CLI run writes; null when there is none.
        /// </summary>
        public string ReadPredictiveDataLog()
        {
            return ReadLog(PREDICTIVE_DATA_LOG_FILENAME);
        }

        private static string ReadLog(string fileName)
        {
            string logPath = Path.Combine(Util.ProgramDataLDiagPath, fileName);
            return File.Exists(logPath) ? File.ReadAllText(logPath) : null;
        }
    }
}
