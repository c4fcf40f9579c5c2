// Stand-in for System.Management.ObjectGetOptions, InvokeMethodOptions and MethodDataCollection (named only by the code).
using System;

namespace System.Management
{
    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }

    public class MethodDataCollection
    {
        internal MethodDataCollection()
        {
        }
    }
}
