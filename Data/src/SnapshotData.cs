using System.IO;
using DataInterface;

namespace Data
{
    /// <summary>
    /// The hardware baseline, one JSON file in the given folder.
    /// </summary>
    public class SnapshotData : ISnapshotData
    {
        public const string BASELINE_FILENAME = "baseline.json";

        /// <summary>
        /// Null when the folder or file is missing or the file is empty.
        /// </summary>
        public string ReadBaselineFile(string dir)
        {
            string baselinePath = Path.Combine(dir, BASELINE_FILENAME);
            if (!File.Exists(baselinePath))
            {
                return null;
            }

            string json = File.ReadAllText(baselinePath);
            return string.IsNullOrEmpty(json) ? null : json;
        }

        /// <summary>
        /// Overwrites any earlier baseline; the caller creates the folder.
        /// </summary>
        public void WriteBaselineFile(string json, string dir)
        {
            File.WriteAllText(Path.Combine(dir, BASELINE_FILENAME), json);
        }

        /// <summary>
        /// Nothing happens when there is no baseline.
        /// </summary>
        public void DeleteBaselineFile(string dir)
        {
            string baselinePath = Path.Combine(dir, BASELINE_FILENAME);
            if (File.Exists(baselinePath))
            {
                File.Delete(baselinePath);
            }
        }
    }
}
