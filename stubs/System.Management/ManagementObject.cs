// Stand-in for System.Management.ManagementObject (a WMI instance, bound by object path or returned by a query).
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        // Set when the object was made from an object path; the instance is looked up on first use.
        internal string ObjectPath;

        public ManagementObject(string path)
            : this(null, path, (ObjectGetOptions)null)
        {
        }

        public ManagementObject(string scopeString, string pathString, ObjectGetOptions options)
            : base(null, null, null)
        {
            string ns = scopeString;
            string path = Repository.SplitNamespace(pathString, ref ns);
            Namespace = Repository.NormalizeNamespace(ns);
            ObjectPath = path;
            ClassName = Repository.PathClassName(path);
        }

        internal ManagementObject(string ns, string className, IDictionary<string, object> properties)
            : base(ns, className, properties)
        {
        }

        internal override IDictionary<string, object> Values
        {
            get
            {
                if (Props == null)
                {
                    IDictionary<string, object> found = Repository.Load().FindInstance(Namespace, ObjectPath);
                    if (found == null)
                    {
                        throw new ManagementException("Not found ");
                    }
                    Props = new Dictionary<string, object>(found, StringComparer.OrdinalIgnoreCase);
                }
                return Props;
            }
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return Methods.InParameters(Namespace, ClassName, methodName);
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            // The options argument is ignored, while the real call honors its timeout and context.
            return Methods.Invoke(this, methodName, inParameters);
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            return Methods.Invoke(this, methodName, args);
        }
    }
}
