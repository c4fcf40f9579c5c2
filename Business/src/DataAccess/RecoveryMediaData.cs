/*
 * Finds the recovery program on a given partition by appending Q_DRIVE directly to the partition's
 * Caption. The result is null when there is no partition, an empty string when the file is
 * missing, and the full path otherwise.
 */
using Business.DataAccess.Interfaces;
using Data;
using Entity;
using System.IO;
using System.Management;

namespace Business.DataAccess
{
    class RecoveryMediaData : Data, IRecoveryMediaData
	{
        public string Q_DRIVE = @"\LenovoQDrive.exe";

        public string getThinkFamilyRecovery(LogicalDiskInfo QPartition)
        {
            string path = null;
            if (QPartition != null)
            {
                if (File.Exists(QPartition.Caption + Q_DRIVE))
                    path = QPartition.Caption + Q_DRIVE;
                else
                    path = "";
            }

            return path;
        }
	}
}
