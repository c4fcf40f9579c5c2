// Stand-in for System.Management.ObjectQuery and SelectQuery (WQL query text).
using System;

namespace System.Management
{
    public class ObjectQuery
    {
        internal readonly string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class SelectQuery : ObjectQuery
    {
        /// <summary>
        /// Keeps the text as given, while the real SelectQuery turns a bare class name into a
        /// SELECT.
        /// </summary>
        public SelectQuery(string query)
            : base(query)
        {
        }
    }
}
