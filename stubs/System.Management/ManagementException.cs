// Stand-in for System.Management.ManagementException (WMI error), raised by the System.Management stand-in.
using System;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }
}
