// Stand-in for System.Management.ManagementScope (a WMI namespace on a machine).
using System;

namespace System.Management
{
    public class ManagementScope
    {
        internal readonly string Path;

        public ManagementScope(string path)
        {
            Path = path;
        }

        public void Connect()
        {
            Repository.NormalizeNamespace(Path);
        }
    }
}
