using System.Collections.Generic;

namespace Business.SystemInfo
{
    /// <summary>
    /// The attribute table of the VendorSpecific bytes of MSStorageDriver_ATAPISmartData: after a
    /// 2-byte revision, 30 12-byte records of id, flags (2 bytes), value and 8 vendor bytes.
    /// </summary>
    public class SmartData
    {
        private const int OFFSET = 2;
        private const int RECORD_LENGTH = 12;
        private const int RECORD_COUNT = 30;

        public IEnumerable<SmartAttribute> Attributes { get; private set; }

        /// <summary>
        /// Ids 0x00, 0xFE and 0xFF mark empty slots and are skipped.
        /// </summary>
        public SmartData(byte[] vendorSpecific)
        {
            var attributes = new List<SmartAttribute>();
            for (int offset = OFFSET; offset < OFFSET + RECORD_COUNT * RECORD_LENGTH && offset + RECORD_LENGTH <= vendorSpecific.Length; offset += RECORD_LENGTH)
            {
                byte id = vendorSpecific[offset];
                if (id == 0x00 || id == 0xFE || id == 0xFF)
                {
                    continue;
                }
                var attribute = new SmartAttribute();
                attribute.AttributeType = (SmartAttributeType)id;
                attribute.Flags = (ushort)(vendorSpecific[offset + 1] | (vendorSpecific[offset + 2] << 8));
                attribute.Value = vendorSpecific[offset + 3];
                attribute.VendorData = new byte[8];
                System.Array.Copy(vendorSpecific, offset + 4, attribute.VendorData, 0, 8);
                attributes.Add(attribute);
            }
            Attributes = attributes;
        }
    }
}
