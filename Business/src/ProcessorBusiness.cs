/*
 * Lists processors for the business layer by querying Win32_Processor in root\CIMV2 directly. Each
 * row's ID, name, manufacturer, core count and logical-processor count are stored as text in a
 * CPUInfo. The data object given to the constructor goes to the base class; GetInformation does
 * not use it.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Aspect;
using Business.DataAccess.Interfaces;
using Entity;
using Entity.Attribute;

namespace Business
{
    /// <summary>
    /// Reads the processors from WMI, one CPUInfo per Win32_Processor instance.
    /// </summary>
    [LogAspect]
    [CanExecute]
    public class ProcessorBusiness : Business<List<CPUInfo>, IData>
    {
        /// <summary>
        /// Passes nothing to the base class, which GetInformation does not need.
        /// </summary>
        public ProcessorBusiness()
        {
        }

        public ProcessorBusiness(IData data)
            : base(data)
        {
        }

        /// <summary>
        /// A failed query gives one entry whose ERRO holds the message.
        /// </summary>
        [CanExecute]
        public override List<CPUInfo> GetInformation()
        {
            var list = new List<CPUInfo>();
            try
            {
                string query = "SELECT * FROM Win32_Processor ";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
                foreach (ManagementObject objeto in searcher.Get())
                {
                    var cpu = new CPUInfo();
                    cpu.DeviceID = Util.GetValue(objeto["DeviceID"]);
                    cpu.Name = Util.GetValue(objeto["Name"]);
                    cpu.Manufacturer = Util.GetValue(objeto["Manufacturer"]);
                    cpu.Core = Util.GetValue(objeto["NumberOfCores"]);
                    cpu.NumberOfLogicalProcessors = Util.GetValue(objeto["NumberOfLogicalProcessors"]);
                    list.Add(cpu);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                // The error entry is appended after any processors already read, so a failure
                // partway through the loop returns those partial rows followed by the ERRO entry.
                list.Add(new CPUInfo { ERRO = e.Message });
            }
            return list;
        }
    }
}
