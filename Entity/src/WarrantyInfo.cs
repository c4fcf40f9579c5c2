using System;

namespace Entity
{
    /// <summary>
    /// Warranty lookup result for this machine; ReturnCode starts as INVALID until a lookup sets
    /// it.
    /// </summary>
    public class WarrantyInfo
    {
        /// <summary>
        /// Flag values combine, so a result can carry several failure reasons at once; SUCCESS is
        /// the zero value and therefore cannot be tested with HasFlag.
        /// </summary>
        [Flags]
        public enum WarrantyCodeEnum : uint
        { 
            SUCCESS = 0,
            NO_INTERNET_CONNECTION = 1 << 0,
            NOT_A_EVRITRA_SYSTEM = 1 << 1,
            REQUEST_TIMEOUT = 1 << 2,
            /// <summary>
            /// The high bits sit far from the low per-failure bits, so new failure bits can be
            /// added at 1 &lt;&lt; 3 upward without colliding.
            /// </summary>
            DISABLED_BY_ADMINISTRATOR = 0x40000000,
            INVALID = 0x80000000
        }

        public bool cached {get;set;} //determine if this is a cachable item
        public string product { get; set; } //Product name
        public string serial { get; set; } //System serial number
        public string type { get; set; } //System type
        public string wed { get; set; } //Warranty expiration date
        public string error { get; set; }//Error message
        public bool hasValidInfo {get;set;} //this determines if it found correct information on the system
		public bool isFromServer {get;set;}
        public bool unableToConnect { get; set; } //True if it the http request failed
        /// <summary>
        /// Computed from wed on every read; the setter discards values so serializers that write
        /// the property do not fail.
        /// </summary>
        public int daysLeft {
            get
            {
                int daysLeftToExpire = 0;
                // An empty or unparsable date yields 0, which cannot be told apart from a warranty
                // that ends today.
                if (!String.IsNullOrEmpty(wed))
                {
                    DateTime today = System.DateTime.Now.Date;
                    DateTime? wedDateTime = Util.ConvertToDateDefaultCulture(wed);

                    if (wedDateTime.HasValue)
                    {
                        // Both sides are taken at midnight, so the difference is a whole number of
                        // days, e.g. expiry 10 March and today 1 March gives 9. A past date gives
                        // a negative value.
                        double differenceInDays = wedDateTime.Value.Date.Subtract(today).TotalDays;
                        daysLeftToExpire = Convert.ToInt32(differenceInDays);
                    }
                }
                return daysLeftToExpire;
            }
            set { }
        }
         public string lastCheck { get; set; }
        public bool expired {get;set;}
        public string batteryWED { get; set; } //Battery warranty expiration date

        //Below tags are present in the WarrantyInfo.xml output
        public string barCode { get; set; }
        public string batteryBarCode { get; set; }

        public bool validBarcode { get; set; } //specifies if barcode was valid or not

        public string serialNumber { get; set; }  //System serial number
        public bool hasPartInfo { get; set; } //determines if the part information success

        //Returns true if the returned information is valid as per a product
        public bool Product {get;set;}


        //Returns the description of alert 
		public Alert Alert { get; set; }

        //Returns the condition  of threshold for alert
        public string statusCode { get; set; }

        //Returns the return codes.
        public WarrantyCodeEnum ReturnCode { get; set; }


        /// <summary>
        /// INVALID marks a record that no lookup has filled in yet.
        /// </summary>
        public WarrantyInfo()
        { 
            //Init the return code to INVALID, as it has not been executed at all yet.
            ReturnCode = WarrantyCodeEnum.INVALID; 
        }
    }
}
