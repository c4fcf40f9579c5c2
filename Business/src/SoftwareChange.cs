/*
 * Two serializable records for installed software: SoftwareChange holds a program's name,
 * publisher, version, install date and date and lists by its name, and SoftwareChangeLOG pairs a
 * name and version with a command and date and lists as name and command joined by " - ".
 */
using System;

namespace Business
{
    /// <summary>
    /// One installed program as read from the Uninstall keys of the registry.
    /// </summary>
    [Serializable]
    public class SoftwareChange
    {
        public string Name { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public DateTime InstallDate { get; set; }
        public DateTime Date { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class SoftwareChangeLOG
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Command { get; set; }
        public DateTime Date { get; set; }
        public override string ToString()
        {
            return this.Name + " - " + this.Command;
        }
    }
}
