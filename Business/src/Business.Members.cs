using System.Collections.Generic;
using Entity;

namespace Business
{
    public abstract partial class Business<T, D>
    {
        /// <summary>
        /// The data-access object under the name some subclasses use; the same field as dataAccess.
        /// </summary>
        protected D Data
        {
            get { return dataAccess; }
            set { dataAccess = value; }
        }

        /// <summary>
        /// No custom flag by default: flag 0 is always enabled.
        /// </summary>
        public virtual CustomFlagsEnum GetFlag()
        {
            return (CustomFlagsEnum)0;
        }

        /// <summary>
        /// No main alert unless a subclass picks one.
        /// </summary>
        public virtual Alert GetMainAlert(List<Alert> alerts, T result)
        {
            return null;
        }
    }
}
