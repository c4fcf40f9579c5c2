/*
 * Backup status, last backup and next backup, all held as strings.
 */
namespace Entity
{
    public class WindowsBackupInfo
    {
        public string winStatus { get; set; }
        public string winLastBackup { get; set; }
        public string winNextBackup { get; set; }
    }
}
