namespace DataInterface
{
    public interface ISnapshotData
    {
        /// <summary>
        /// Null when the baseline file is missing or empty.
        /// </summary>
        string ReadBaselineFile(string dir);
        void WriteBaselineFile(string json, string dir);
        void DeleteBaselineFile(string dir);
    }
}
