// Stand-in for System.Management.ManagementPath (a WMI object or class path).
using System;

namespace System.Management
{
    public class ManagementPath
    {
        internal readonly string Path;

        public ManagementPath(string path)
        {
            Path = path;
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
