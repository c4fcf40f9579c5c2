/*
 * Defines plain data records describing a disk, its partitions and the volume on each partition,
 * together with enums for partition style, MBR and GPT partition types and device media types. A
 * Disk holds a list of Partition objects, and each Partition may refer to one Volume, so the model
 * nests disk, then partition, then volume. DiskInterfaceException carries an optional numeric
 * error code, and DiskInterface reduces a media-type code to one of four short labels.
 */
using System;
using System.Collections.Generic;

using HANDLE = System.IntPtr;

namespace DiskPartitionInterface
{
    public class Volume
    {
        public string Label;
        public string FileSystem;
        public UInt64 Capacity;
        public UInt64 FreeSpace;
        /// <summary>
        /// Paths is a list, so one volume can be reached through more than one path; the field has
        /// no initializer and stays null until assigned.
        /// </summary>
        public List<string> Paths;
    }

    public class Partition
    {
        public int PartitionNumber;
        public Int64 StartingOffset;
        public Int64 PartitionLength;
        public PartitionStyle PartitionStyle;
        public Boolean BootIndicator;
        public Boolean RecognizedPartition;
        public int HiddenSectors;
        public MBRPartitionType MBRPartitionType;
        public GPTPartitionType GPTPartitionType;
        /// <summary>
        /// Volume is a plain reference with no initializer, so it is null unless a caller sets it.
        /// </summary>
        public Volume Volume;
    }

    public class Disk
    {
        public int DiskIndex;
        public string Vendor;
        public string ProductId;
        public string SerialNumber;
        public string ProductRevision;
        public string DevicePath;
        public Boolean MediaRemovable;
        public Boolean DeviceHotplug;
        public Boolean MediaHotplug;
        public string MediaType;
        public PartitionStyle PartitionStyle;
        public Int64 DiskSize;
        public Int64 UnallocatedSpace;
        /// <summary>
        /// Partitions has no initializer and stays null until a caller assigns a list.
        /// </summary>
        public List<Partition> Partitions;
    }

    public enum PartitionStyle
    {
        /// <summary>
        /// Values are set explicitly, so casting an integer 0, 1 or 2 gives MBR, GPT or RAW
        /// respectively.
        /// </summary>
        MBR = 0,
        GPT = 1,
        RAW = 2
    }
    
    public enum MBRPartitionType
    {
        /// <summary>
        /// Each value is the one-byte type code of an MBR partition entry, so the enum can be cast
        /// straight from that byte; a byte not listed still casts but matches no named member.
        /// </summary>
        EntryUnused = 0x00,
        Fat12 = 0x01,
        Xenix1 = 0x02,
        Xenix2 = 0x03,
        Fat16 = 0x04,
        Extended = 0x05,
        Huge = 0x06,
        InstallableFileSystem = 0x07,
        OS2BootManager = 0x0A,
        Fat32 = 0x0B,
        Fat32LBA = 0x0C,
        Fat16LBA = 0x0E,
        ExtendedLBA = 0x0F,
        PReP = 0x41,
        LogicalDiskManager = 0x42,
        Unix = 0x63,
        HibernatePartition = 0x84,
        RescueAndRecovery1 = 0x12,
        RescueAndRecovery2 = 0x17,
        LenovoFactoryRecovery = 0x27,
        ExpressCache = 0x9F
    }

    public enum GPTPartitionType
    {
        /// <summary>
        /// Members take implicit values starting at 0, so EntryUnused is 0 and BiosBoot is 8;
        /// inserting a member shifts every later number.
        /// </summary>
        EntryUnused,
        BasicData,
        EFISystem,
        MicrosoftReserved,
        LDMMetadata,
        LDMData,
        MicrosoftRecovery,
        MBRScheme,
        BiosBoot,
        IntelFastFlash,
        IBMGeneralParallelFS,
        Hibernation
    }

    internal enum _MEDIA_TYPE
    {
        /// <summary>
        /// Values are explicit because ConvertMediaType matches on them; renumbering a member
        /// changes which label it gets.
        /// </summary>
        Unknown = 0,
        F5_1Pt2_512 = 1,
        F3_1Pt44_512 = 2,
        F3_2Pt88_512 = 3,
        F3_20Pt8_512 = 4,
        F3_720_512 = 5,
        F5_360_512 = 6,
        F5_320_512 = 7,
        F5_320_1024 = 8,
        F5_180_512 = 9,
        F5_160_512 = 10,
        RemovableMedia = 11,
        FixedMedia = 12,
        F3_120M_512 = 13,
        F3_640_512 = 14,
        F5_640_512 = 15,
        F5_720_512 = 16,
        F3_1Pt2_512 = 17,
        F3_1Pt23_1024 = 18,
        F5_1Pt23_1024 = 19,
        F3_128Mb_512 = 20,
        F3_230Mb_512 = 21,
        F8_256_128 = 22,
        F3_200Mb_512 = 23,
        F3_240M_512 = 24,
        F3_32M_512 = 25
    }

    public class DiskInterfaceException : System.Exception
    {
        /// <summary>
        /// Every constructor without a code parameter sets this to 0, so 0 means no code was
        /// supplied.
        /// </summary>
        uint errorCode;
        public uint ErrorCode { get { return errorCode; } }
        public DiskInterfaceException(string message, System.Exception innerException, uint code) : base(message, innerException) { errorCode = code; }
        public DiskInterfaceException(string message, System.Exception innerException) : base(message, innerException) { errorCode = 0; }
        public DiskInterfaceException(string message, uint code) : base(message) { errorCode = code; }
        public DiskInterfaceException(string message) : base(message) { errorCode = 0; }
        public DiskInterfaceException(uint code) : base() { errorCode = code; }
        public DiskInterfaceException() : base() { errorCode = 0; }
    }

    public class DiskInterface
    {
        private string ConvertMediaType(_MEDIA_TYPE type)
        {
            // Groups codes into four labels: 0 gives Unknown, every floppy-size member gives
            // Floppy, 11 gives Removable and 12 gives Fixed; for example a raw 12 cast to
            // _MEDIA_TYPE returns Fixed.
            switch (type)
            {
                case _MEDIA_TYPE.Unknown:
                    return "Unknown";
                case _MEDIA_TYPE.F5_1Pt2_512:
                case _MEDIA_TYPE.F3_1Pt44_512:
                case _MEDIA_TYPE.F3_2Pt88_512:
                case _MEDIA_TYPE.F3_20Pt8_512:
                case _MEDIA_TYPE.F3_720_512:
                case _MEDIA_TYPE.F5_360_512:
                case _MEDIA_TYPE.F5_320_512:
                case _MEDIA_TYPE.F5_320_1024:
                case _MEDIA_TYPE.F5_180_512:
                case _MEDIA_TYPE.F5_160_512:
                case _MEDIA_TYPE.F3_120M_512:
                case _MEDIA_TYPE.F3_640_512:
                case _MEDIA_TYPE.F5_640_512:
                case _MEDIA_TYPE.F5_720_512:
                case _MEDIA_TYPE.F3_1Pt2_512:
                case _MEDIA_TYPE.F3_1Pt23_1024:
                case _MEDIA_TYPE.F5_1Pt23_1024:
                case _MEDIA_TYPE.F3_128Mb_512:
                case _MEDIA_TYPE.F3_230Mb_512:
                case _MEDIA_TYPE.F8_256_128:
                case _MEDIA_TYPE.F3_200Mb_512:
                case _MEDIA_TYPE.F3_240M_512:
                case _MEDIA_TYPE.F3_32M_512:
                    return "Floppy";
                case _MEDIA_TYPE.RemovableMedia:
                    return "Removable";
                case _MEDIA_TYPE.FixedMedia:
                    return "Fixed";
                // A value outside the declared members, such as one cast from 30, falls through
                // here and also yields Unknown instead of throwing.
                default:
                    return "Unknown";
            }    
        }
    }
}
