/*
 * Backup status fields, all held as strings: installation state, application, last, next and
 * canceled backups, status, backup location, and a path.
 */
namespace Entity
{
    public class EvritraBackupInfo
    {
        /// <summary>
        /// Every property is set to an empty string here, so none of them is null unless a caller
        /// later assigns null.
        /// </summary>
        public EvritraBackupInfo()
        {
            rnrInstalled = string.Empty;
            rnrApp = string.Empty;
            rnrLastBackup = string.Empty;
            rnrCanceled = string.Empty;
            rnrStatus = string.Empty;
            rnrNextBackup = string.Empty;
            rnrBackupLocation = string.Empty;
            oneKeyPath = string.Empty;
        }

        public string rnrInstalled { get; set; }
        public string rnrApp { get; set; }
        public string rnrLastBackup { get; set; }
        public string rnrCanceled { get; set; }
        public string rnrStatus { get; set; }
        public string rnrNextBackup { get; set; }
        public string rnrBackupLocation { get; set; }
        public string oneKeyPath { get; set; }   
    }
}
