/*
 * Base for business classes that produce one information object of type T from a data-access
 * object of type D. The machine-family checks go straight to dataAccess, and GetMainAlert computes
 * the current information and hands it to the two-argument overload.
 */
using System.Collections.Generic;
using Business.DataAccess.Interfaces;
using Entity;
using Entity.Attribute;

namespace Business
{
    public abstract partial class Business<T, D> : IAlertBusiness where D : IData
    {
        protected D dataAccess;

        [CanExecute]
        public abstract T GetInformation();

        /// <summary>
        /// Leaves dataAccess unset, so a subclass that relies on it must assign dataAccess itself
        /// before any family check.
        /// </summary>
        protected Business()
        {
        }

        protected Business(D data)
        {
            this.dataAccess = data;
        }

        public CPUArchitectureEnum GetCPUArchitecture()
        {
            // Uses a new MachineMonitorBusiness on each call instead of dataAccess, so the answer
            // does not depend on D.
            var cpuBusiness = new MachineMonitorBusiness(new Data.DataFactory());
            return cpuBusiness.GetInformation().OSArchitecture;
        }

        public bool IsThinkPad()
        {
            return this.dataAccess.IsThinkPad();
        }

        public bool IsIdea()
        {
            return this.dataAccess.IsIdea();
        }

        public bool IsNotebook()
        {
            return this.dataAccess.IsNotebook();
        }

        public bool IsEdge()
        {
            return this.dataAccess.IsEdge();
        }

        public bool IsEvritra()
        {
            return this.dataAccess.IsEvritra();
        }

        public virtual bool IsValid()
        {
            return LargeEnterpriseBusiness.IsCustomFlagEnabled(GetFlag());
        }

        public virtual Alert GetMainAlert(List<Alert> alerts)
        {
            // The information is computed anew on every call and passed with the alerts to the
            // two-argument overload.
            var result = GetInformation();
            return GetMainAlert(alerts, result);
        }
    }
}
