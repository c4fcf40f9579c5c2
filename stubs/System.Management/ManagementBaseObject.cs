// Stand-in for System.Management.ManagementBaseObject (a WMI object: instance, class or method parameters).
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject : IDisposable
    {
        internal string Namespace;
        internal string ClassName;
        internal IDictionary<string, object> Props;

        internal ManagementBaseObject(string ns, string className, IDictionary<string, object> properties)
        {
            Namespace = ns;
            ClassName = className;
            Props = properties == null ? null : new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        internal virtual IDictionary<string, object> Values
        {
            get { return Props; }
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!Values.TryGetValue(propertyName, out value))
                {
                    throw new ManagementException("Not found ");
                }
                return value;
            }
            set
            {
                // An unknown name is added here, while the real setter throws ManagementException
                // "Not found" for a property the object lacks.
                Values[propertyName] = value;
            }
        }

        public void Dispose()
        {
        }
    }
}
