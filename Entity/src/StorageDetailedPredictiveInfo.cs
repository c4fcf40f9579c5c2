/*
 * Names one storage device by name and UDI and lists its SMART attribute rows.
 */
using System.Collections.Generic;

namespace Entity
{
    public class StorageDetailedPredictiveInfo
    {
        public string DeviceName { get; set; }
        public string UDI { get; set; }
        public List<DetailedPredictiveSmartAttributesInfo> SmartAttributes { get; set; }
    }
}
