using Entity;
using Entity.Attribute;
using System.Collections.Generic;

namespace Business
{
    /// <summary>
    /// Class that will encapsulate all logic and communication with Data.
    /// Temporary only for alert Providers
    /// </summary>
    public abstract class MonitorAlertBusiness<T, D> : MonitorAPIBusiness<T, D>, IAlertBusiness
        where T : class
    {
        // Class constructor
        protected MonitorAlertBusiness(DataInterface.IDataFactory dataFactory)
            : base(dataFactory)
        {
        }

        /// <summary>
        /// Picks the representative alert from the list using the loaded data.
        /// </summary>
        public abstract Alert GetMainAlert(List<Alert> alerts, T result);

        /// <summary>
        /// Declared without override, so it hides the base IsValid, and calls made through the base
        /// type bind to the base version.
        /// </summary>
        public virtual bool IsValid()
        {
            return LargeEnterpriseBusiness.IsCustomFlagEnabled(GetFlag());
        }

        public virtual Alert GetMainAlert(List<Alert> alerts)
        {
            // Served from the cache unless a reset was flagged from within this assembly.
            T result = GetInformation();

            return GetMainAlert(alerts, result);
        }
    }
}
