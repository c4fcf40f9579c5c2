/*
 * Generic base that adds a null-checked data provider and a feature-flag gate to MonitorBusiness;
 * subclasses assign Data and name their flag through GetFlag, which IsValid checks.
 */
using Entity;

namespace Business
{
    /// <summary>
    /// Class that will encapsulate all logic and communication with Data
    /// </summary>
    public abstract class MonitorAPIBusiness<T, D> : MonitorBusiness<T>
        where T : class
    {
        private D _data;
        protected D Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Rejecting null here means subclasses can use Data without null checks once it is
                // assigned.
                if (value == null)
                {
                    throw new System.ArgumentException("DataFactory returned a null data provider.", "dataFactory.GetData()");
                }

                _data = value;
            }
        }

        // Class constructor
        protected MonitorAPIBusiness(DataInterface.IDataFactory dataFactory)
            : base(dataFactory)
        {
        }

        public abstract CustomFlagsEnum GetFlag();

        public virtual bool IsValid()
        {
            return LargeEnterpriseBusiness.IsCustomFlagEnabled(GetFlag());
        }
    }
}
