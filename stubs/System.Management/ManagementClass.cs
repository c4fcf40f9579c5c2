// Stand-in for System.Management.ManagementClass (a WMI class: existence, instances, static methods).
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path)
            : this(null, path, null)
        {
        }

        public ManagementClass(string scope, string path, ObjectGetOptions options)
            : base(Repository.NormalizeNamespace(Repository.ScopeOf(scope, path)), Repository.PathClassName(Repository.SplitNamespace(path)), new Dictionary<string, object>())
        {
        }

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : this(scope == null ? null : scope.Path, path == null ? null : path.Path, options)
        {
        }

        public MethodDataCollection Methods
        {
            get
            {
                if (Repository.Load().FindClass(Namespace, ClassName) == null)
                {
                    throw new ManagementException("Not found ");
                }
                // Unlike the real property, the collection returned holds no method data; this
                // getter only checks that the class exists.
                return new MethodDataCollection();
            }
        }

        public ManagementObjectCollection GetInstances()
        {
            string ns = Namespace;
            string className = ClassName;
            return new ManagementObjectCollection(delegate
            {
                WmiClass wmiClass = Repository.Load().FindClass(ns, className);
                if (wmiClass == null)
                {
                    throw new ManagementException("Not found ");
                }
                return wmiClass.Select(null, null);
            });
        }
    }
}
