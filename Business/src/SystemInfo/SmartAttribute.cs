using System.Management;
using System.Runtime.InteropServices;

namespace Business.SystemInfo
{
    // Windows does not provide a structure for SMART attributes
    // as it's as standardized as a bag of a dead cats
    // We simply define it ourselves here
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SmartAttribute
    {
        public SmartAttributeType AttributeType;
        public ushort Flags;
        public byte Value;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] VendorData;

        // Flags to tell us about the attribute
        public bool Advisory { get { return (Flags & 0x01) == 0; } }
        /// <summary>
        /// Advisory and FailureImminent are complementary: bit 0 clear is advisory, set is
        /// prefailure.
        /// </summary>
        public bool FailureImminent { get { return (Flags & 0x01) == 1; } }
        public bool OnlineDataCollection { get { return (Flags & 0x02) == 2; } }
    }
}
