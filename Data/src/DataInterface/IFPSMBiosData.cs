namespace DataInterface
{
    public interface IFPSMBiosData
    {
        /// <summary>
        /// One "key:::value" per line; a bare "MemoryDevice" line starts a memory device.
        /// </summary>
        string GetFPSMBiosInfo();
    }
}
