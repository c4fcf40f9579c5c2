using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Business.DataAccess
{
    /// <summary>
    /// Parse XML data of iBase warranty
    /// </summary>
    public class IBaseWarranty
    {
        #region Constances
        /// <summary>
        /// Suffix for battery SDF
        /// </summary>
        private const string SDFBATTERYSUFFIX = "BAT";

        /// <summary>
        /// FRU category for battery
        /// </summary>
        private const string BATTERYFRUCATEGORY = "BA";

        /// <summary>
        /// URL for iBase server to query warranty info
        /// </summary>
        private const string IBASEQUERYURL = "warranty-service.example/POIRequest.aspx";
        
        /// <summary>
        /// Query data for iBase server
        /// </summary>
        private const string IBASEPOSTDATA = "xml=<wiInputForm source='ibase'><id>YOUR_ID</id><pw>YOUR_PASSWORD</pw><product>{0}</product><serial>{1}</serial><wiOptions><machine/><parts/><service/><upma/><entitle/></wiOptions></wiInputForm>";

        /// <summary>
        /// Content type of HTTP post
        /// </summary>
        private const string CONTENTTYPE = "application/x-www-form-urlencoded";

        /// <summary>
        /// Method type of iBase request
        /// </summary>
        private const string METHOD = "POST";

        /// <summary>
        /// HTTP protocol
        /// </summary>
        private const string HTTPPROTOCOL = "http://";

        /// <summary>
        /// HTTPS protocol
        /// </summary>
        private const string HTTPSPROTOCOL = "https://";

        /// <summary>
        /// Timeout for HTTP query
        /// </summary>
        private const int TIMEOUT = 30000; 

        #endregion

        #region Classes

        /// <summary>
        /// Base Warranty Info 
        /// </summary>
        public class IBaseInfo
        {
            /// <summary>
            /// Base Battery Warranty End Date 
            /// </summary>
            public DateTime? BaseBatteryWarrantyEndDate { get; set; }

            /// <summary>
            /// Base Battery Warranty Description
            /// </summary>
            public string BaseBatteryWarrantyDesc { get; set; }

            /// <summary>
            /// Upgrade System Warranty End Date
            /// </summary>
            public DateTime? UpgradeSystemWarrantyEndDate { get; set; }

            /// <summary>
            /// Upgrade System Warranty Description
            /// </summary>
            public string UpgradeSystemWarrantyDesc { get; set; }

            /// <summary>
            /// Upgrade Battery Warranty End Date 
            /// </summary>
            public DateTime? UpgradeBatteryWarrantyEndDate { get; set; }

            /// <summary>
            /// Upgrade Battery Warranty Description
            /// </summary>
            public string UpgradeBatteryWarrantyDesc { get; set; }

            /// <summary>
            /// Base System Warranty End Date  
            /// </summary>
            public DateTime? BaseSystemWarrantyEndDate { get; set; }

            /// <summary>
            /// Base System Warranty Description
            /// </summary>
            public string BaseSystemWarrantyDesc { get; set; }

            /// <summary>
            /// Error message 
            /// </summary>
            public string ErrorMsg { get; set; }

            /// <summary>
            /// Battery barcode 
            /// </summary>
            public string BatteryBarcode { get; set; }
        }

        /// <summary>
        /// Base Warranty Info XML root element
        /// </summary>
        [Serializable]
        [XmlRoot("wiOutputForm")]
        public class IBaseWarrantyOutputForm
        {
            /// <summary>
            /// Warranty Info
            /// </summary>
            [XmlElement("warrantyInfo")]
            public IBaseWarrantyInfo WarrantyInfo { get; set; }
        }

        /// <summary>
        ///  Base input XML root element
        /// </summary>
        [Serializable]
        [XmlRoot("wiInputForm")]
        public class IBaseWarrantyInputForm
        {
            /// <summary>
            /// Messages for information
            /// </summary>
            [XmlArray("xmlMessages")]
            [XmlArrayItem("xmlMessage", typeof(string))]
            public string[] Messages { get; set; }
        }

        /// <summary>
        /// Base Warranty Info 
        /// </summary>
        [Serializable]
        public class IBaseWarrantyInfo
        {
            /// <summary>
            /// Base Service Info
            /// </summary>
            [XmlElement("serviceInfo")]
            public IBaseServiceInfo ServiceInfo { get; set; }

            /// <summary>
            /// Base Parts Info for batter
            /// </summary>
            [XmlArray("partInfoList")]
            [XmlArrayItem("partInfo", typeof(IBasePart))]
            public IBasePart[] PartsList { get; set; }

            /// <summary>
            /// Base UPMA info for upgrade warranty
            /// </summary>
            [XmlArrayItem("upma", typeof(IBaseUpma))]
            [XmlArray("upmaList")]
            public IBaseUpma[] UpmaList { get; set; }
        }

        /// <summary>
        /// Warranty service info
        /// </summary>
        [Serializable]
        public class IBaseServiceInfo
        {
            /// <summary>
            /// SDF codes for entitlement
            /// </summary>
            [XmlElement("sdf")]
            public string[] SDF { get; set; }

            /// <summary>
            /// Description for SDF codes
            /// </summary>
            [XmlElement("sdfDesc")]
            public string[] SDFDesc { get; set; }

            /// <summary>
            /// End date of warranty for entitlement
            /// </summary>
            [XmlElement("wed")]
            public DateTime[] WarrantyEnd { get; set; }
        }

        /// <summary>
        /// Part info
        /// </summary>
        [Serializable]
        public class IBasePart
        {
            /// <summary>
            /// Barcode
            /// </summary>
            [XmlElement("barcode")]
            public string Barcode { get; set; }

            /// <summary>
            /// FRU category
            /// </summary>
            [XmlElement("fruCat")]
            public string FRUCategory { get; set; }
        }

        /// <summary>
        /// UPMA info
        /// </summary>
        [Serializable]
        public class IBaseUpma
        {
            /// <summary>
            /// SDF code
            /// </summary>
            [XmlElement("mSDF")]
            public string SDF { get; set; }

            /// <summary>
            /// Description for SDF codes
            /// </summary>
            [XmlElement("mSDFDesc")]
            public string SDFDesc { get; set; }

            /// <summary>
            /// End date of warranty
            /// </summary>
            [XmlElement("mEndDate")]
            public DateTime WarrantyEnd { get; set; }
        }

        #endregion

        /// <summary>
        /// Get warranry info from iBase websvr;
        /// </summary>
        /// <param name="productNumber">product number</param>
        /// <param name="serialNumber">Serial number</param>
        /// <returns>Retrun instance of IBaseInfo, return null if no any info from iBase websvr</returns>
        public IBaseInfo GetWarrantyInfo(string productNumber, string serialNumber)
        {
            // Returns null when the query yields no reply form. A wiOutputForm reply is parsed
            // into warranty fields. A wiInputForm reply carries only messages, so every warranty
            // field stays null and ErrorMsg holds the first non-empty message.
            IBaseInfo info = null;
            object warrantyForm = null;

            // Always queries over HTTPS, because true is passed here.
            warrantyForm = QueryIBase(true, productNumber, serialNumber);

            if (warrantyForm != null)
            {
                if (warrantyForm is IBaseWarrantyOutputForm)
                {
                    info = ParseWarrantyInfo((IBaseWarrantyOutputForm)warrantyForm);
                }
                else if (warrantyForm is IBaseWarrantyInputForm)
                {
                    info = new IBaseInfo();

                    if (((IBaseWarrantyInputForm)warrantyForm).Messages != null)
                    {
                        foreach (string message in ((IBaseWarrantyInputForm)warrantyForm).Messages)
                        {
                            if (!string.IsNullOrEmpty(message))
                            {
                                info.ErrorMsg = message;
                                break;
                            }
                        }
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Parse iBase info
        /// </summary>
        /// <param name="form">IBaseWarrantyOutputForm instance</param>
        /// <returns>IBaseInfo instance</returns>
        private static IBaseInfo ParseWarrantyInfo(IBaseWarrantyOutputForm warrantyForm)
        {
            // A null form gives null. A form without warrantyInfo still gives an IBaseInfo, with
            // every field null.
            IBaseInfo info = null;
            if (warrantyForm != null)
            {
                info = new IBaseInfo();
                
                //Get battery barcode
                IBasePart[] partList = warrantyForm.WarrantyInfo != null ? warrantyForm.WarrantyInfo.PartsList : null;
                if (partList != null)
                {
                    // The first part whose FRU category matches "BA", ignoring case, supplies the
                    // barcode. Null parts and parts with a null category never match.
                    foreach (IBasePart part in partList)
                    {
                        if (part != null &&
                            string.Compare(part.FRUCategory, BATTERYFRUCATEGORY, true) == 0)//BA: battery
                        {
                            info.BatteryBarcode = part.Barcode;
                            break;
                        }
                    }
                }

                //Get upgrade warranty
                IBaseUpma[] upmaList = warrantyForm.WarrantyInfo != null ? warrantyForm.WarrantyInfo.UpmaList : null;
                if (upmaList != null)
                {
                    foreach (IBaseUpma upma in upmaList)
                    {
                        if (upma != null)
                        {
                            // WarrantyEnd is a non-nullable DateTime, so end always has a value
                            // and end.Value below cannot throw.
                            DateTime? end = EndOfDay(upma.WarrantyEnd);

                            // The system test runs first, so an SDF of exactly "BAT" counts as
                            // system coverage and never as battery coverage.
                            if (IsSystemWarranty(upma.SDF))
                            {
                                // Across all upma entries, the latest end date wins. On equal
                                // dates the earlier entry's description is kept.
                                if (!info.UpgradeSystemWarrantyEndDate.HasValue ||
                                    end.Value > info.UpgradeSystemWarrantyEndDate.Value)
                                {
                                    info.UpgradeSystemWarrantyEndDate = end;
                                    info.UpgradeSystemWarrantyDesc = upma.SDFDesc;
                                }
                                
                            }
                            else if (IsBatteryWarranty(upma.SDF))
                            {
                                if (!info.UpgradeBatteryWarrantyEndDate.HasValue ||
                                    end.Value > info.UpgradeBatteryWarrantyEndDate.Value)
                                {
                                    info.UpgradeBatteryWarrantyEndDate = end;
                                    info.UpgradeBatteryWarrantyDesc = upma.SDFDesc;
                                }                               
                            }
                        }
                    }
                }

                //Get base warranty
                if (warrantyForm.WarrantyInfo != null && warrantyForm.WarrantyInfo.ServiceInfo != null)
                {
                    // These are parallel arrays matched by position. Unlike the upma list, the
                    // last matching entry wins here, not the latest date.
                    string[] entitlements = warrantyForm.WarrantyInfo.ServiceInfo.SDF;
                    string[] descriptions = warrantyForm.WarrantyInfo.ServiceInfo.SDFDesc;
                    DateTime[] endDates = warrantyForm.WarrantyInfo.ServiceInfo.WarrantyEnd;

                    if (entitlements != null &&
                        endDates != null)
                    {
                        // Entries past the end of the descriptions or dates array leave that field
                        // unset. For example, sdf = ["ABC", "X1BAT"] with one wed value gives the
                        // system its date and description, while the battery gets its description
                        // but no date.
                        for (int index = 0; index < entitlements.Length; index++)
                        {
                            if (IsSystemWarranty(entitlements[index]))
                            {
                                if (descriptions != null && descriptions.Length > index)
                                {
                                    info.BaseSystemWarrantyDesc = descriptions[index];
                                }

                                if (endDates.Length > index)
                                {
                                    info.BaseSystemWarrantyEndDate =
                                        EndOfDay(endDates[index]);
                                }
                            }
                            else if (IsBatteryWarranty(entitlements[index]))
                            {
                                if (descriptions != null && descriptions.Length > index)
                                {
                                    info.BaseBatteryWarrantyDesc = descriptions[index];
                                }

                                if (endDates.Length > index)
                                {
                                    info.BaseBatteryWarrantyEndDate =
                                        EndOfDay(endDates[index]);
                                }
                            }
                        }
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// End time for specified day
        /// </summary>
        /// <param name="timestamp">Timestamp of day</param>
        /// <returns>Retrun end time for specified day</returns>
        private static DateTime? EndOfDay(DateTime? timestamp)
        {
            // Null in gives null out. Otherwise the time of day becomes 23:59:59 on the same date,
            // so 08:15:30 turns into 23:59:59. Milliseconds are zero and Kind is kept, so Utc and
            // Local values stay distinguishable.
            DateTime? endOfDay = null;
            if(timestamp.HasValue)
            {
                DateTime dateTime = timestamp.Value;
                endOfDay = new DateTime(dateTime.Year,
                    dateTime.Month,
                    dateTime.Day,
                    23,
                    59,
                    59,
                    dateTime.Kind);
            }

            return endOfDay;        
        }
        /// <summary>
        /// System warranty
        /// </summary>
        /// <param name="sdf">SDF</param>
        /// <returns></returns>
        private static bool IsSystemWarranty(string sdf)
        {
            // Any non-empty code of exactly three characters counts as system coverage, whatever
            // its content.
            return !string.IsNullOrEmpty(sdf) && 3 == sdf.Length;
        }

        /// <summary>
        /// Battery warranty
        /// </summary>
        /// <param name="sdf">SDF</param>
        /// <returns></returns>
        private static bool IsBatteryWarranty(string sdf)
        {
            // This is a case-insensitive suffix test, so "x1bat" and "X1BAT" both count as battery
            // coverage.
            return !string.IsNullOrEmpty(sdf) && sdf.ToUpperInvariant().EndsWith(SDFBATTERYSUFFIX.ToUpperInvariant());
        }

        /// <summary>
        /// Get root element name from XmlRootAttribute
        /// </summary>
        /// <param name="t">Type</param>
        /// <returns>Root element name</returns>
        private static string GetXmlRootAttributeName(Type t)
        {
            // Returns null when the type has no XmlRoot attribute. In that case QueryIBase sends
            // no request and returns null.
            string rootElementName = null;

            if (t != null)
            {
                object[] attributes = t.GetCustomAttributes(typeof(XmlRootAttribute), false);
                if (attributes != null &&
                    attributes.Length > 0)
                {
                    XmlRootAttribute root = attributes[0] as XmlRootAttribute;
                    if (root != null)
                    {
                        rootElementName = root.ElementName;
                    }
                }
            }

            return rootElementName;
        }

        /// <summary>
        /// Validate the server certificate
        /// </summary>
        /// <returns>true if the certificate has no policy errors</returns>
        public static bool ValidateServerCertificate(
             object sender,
             X509Certificate certificate,
             X509Chain chain,
             SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the SSL policy reports no errors at all.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Query from iBase server
        /// </summary>
        /// <param name="useHTTPS">true: use HTTPS query; false use HTTP query</param>
        /// <param name="productNumber">Product number</param>
        /// <param name="serialNumber">Serial number</param>
        /// <returns>iBase warranty form info</returns>
        private static object QueryIBase(bool useHTTPS, string productNumber, string serialNumber)
        {
            // Stays null when the serial number is empty, or when the reply root is neither
            // wiOutputForm nor wiInputForm.
            object warrantyForm = null;
            try
            {
                //Turn on server certificate validatoin in https
                ServicePointManager.ServerCertificateValidationCallback += IBaseWarranty.ValidateServerCertificate;

                if (!string.IsNullOrEmpty(serialNumber))
                {
                    string protocol = useHTTPS ? HTTPSPROTOCOL : HTTPPROTOCOL;
                    string outputFormName = GetXmlRootAttributeName(typeof(IBaseWarrantyOutputForm));
                    string inputFormName = GetXmlRootAttributeName(typeof(IBaseWarrantyInputForm));

                    if (!string.IsNullOrEmpty(outputFormName) && !string.IsNullOrEmpty(inputFormName))
                    {
                        WebRequest webRequest = WebRequest.Create(protocol + IBASEQUERYURL);
                        // A null product number becomes an empty product element. The serial
                        // number is known to be non-empty here.
                        string postData = string.Format(IBASEPOSTDATA, productNumber ?? string.Empty, serialNumber);
                        byte[] requestBytes = Encoding.UTF8.GetBytes(postData);
                        // The value is in milliseconds, so 30000 means 30 seconds, applied to
                        // GetRequestStream and GetResponse.
                        webRequest.Timeout = TIMEOUT;
                        webRequest.Method = METHOD;
                        webRequest.ContentType = CONTENTTYPE;
                        // This is the byte count of the UTF-8 encoding, not the string length.
                        // Each non-ASCII character adds more than one byte.
                        webRequest.ContentLength = requestBytes.Length;
                        using (Stream requestStream = webRequest.GetRequestStream())
                        {
                            if (requestStream != null)
                            {
                                requestStream.Write(requestBytes, 0, requestBytes.Length);
                            }
                        }
                        using (WebResponse wr = webRequest.GetResponse())
                        {
                            using (Stream responseStream = wr.GetResponseStream())
                            {
                                // With XmlResolver set to null, external DTDs and entities
                                // referenced by the reply are not fetched.
                                var xml = new XmlTextReader(responseStream)
                                {
                                    WhitespaceHandling = WhitespaceHandling.Significant,
                                    XmlResolver = null
                                };

                                while (!xml.IsStartElement()) ;

                                XmlSerializer serializer = null;
                                // Root names are compared without regard to case against the
                                // XmlRoot names. The reader is already on the root element, so
                                // Deserialize starts from it.
                                if (
                                    string.Compare(outputFormName, xml.Name, true) == 0)
                                {
                                    serializer = new XmlSerializer(typeof(IBaseWarrantyOutputForm));
                                }
                                else if (
                                    string.Compare(inputFormName, xml.Name, true) == 0)
                                {
                                    serializer = new XmlSerializer(typeof(IBaseWarrantyInputForm));
                                }

                                if (serializer != null)
                                {
                                    warrantyForm = serializer.Deserialize(xml);
                                }
                            }

                            wr.Close();
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // ServicePointManager is process-wide. The callback added before the request is
                // removed here even when the request throws, so it does not accumulate across
                // calls.
                ServicePointManager.ServerCertificateValidationCallback -= IBaseWarranty.ValidateServerCertificate;
            }

            return warrantyForm;
        }
    }
}
