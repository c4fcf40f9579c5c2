namespace Business.SystemInfo
{
    /// <summary>
    /// SMART attribute ids, the first byte of each attribute record.
    /// </summary>
    public enum SmartAttributeType : byte
    {
        StartStopCount = 0x04,
        ReallocatedSectorsCount = 0x05,
        PowerOnHoursPOH = 0x09,
        PowerCycleCount = 0x0C,
        AirflowTemperatureWDC = 0xBE,
        LoadCycleCount = 0xC1,
        ReallocationEventCount = 0xC4,
        UncorrectableSectorCount = 0xC6,
        UltraDMACRCErrorCount = 0xC7
    }
}
