// Stand-in for System.Management.ManagementObjectSearcher (runs a WQL SELECT against the stand-in's repository).
using System;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scope;
        private readonly string query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = Repository.NormalizeNamespace(scope);
            query = queryString;
        }

        public ManagementObjectSearcher(string queryString)
            : this(null, queryString)
        {
        }

        public ManagementObjectSearcher(ObjectQuery query)
            : this(null, query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            string ns = scope;
            string text = query;
            return new ManagementObjectCollection(delegate { return Wql.Run(ns, text); });
        }

        public void Dispose()
        {
        }
    }
}
