// Stand-in for System.Management.ManagementObjectCollection (query or GetInstances result; evaluated on first use, re-enumerable).
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectCollection : ICollection, IEnumerable, IDisposable
    {
        private readonly Func<List<ManagementObject>> source;
        private List<ManagementObject> items;

        internal ManagementObjectCollection(Func<List<ManagementObject>> source)
        {
            this.source = source;
        }

        private List<ManagementObject> Items
        {
            get
            {
                if (items == null)
                {
                    items = source();
                }
                return items;
            }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)Items).CopyTo(array, index);
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(Items);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Releases nothing, while the real collection frees its WMI enumerator here.
        /// </summary>
        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> list;
            private int position = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> list)
            {
                this.list = list;
            }

            public ManagementBaseObject Current
            {
                get { return list[position]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                position++;
                return position < list.Count;
            }

            public void Reset()
            {
                position = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
