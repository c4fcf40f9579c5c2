/*
 * Holds a disk's index and unique id as strings, each behind a property with an explicit backing
 * field.
 */
using System;

namespace Entity
{
    public class DiskDiag
    {
        private String index;
        public String Index
        {
            get { return index; }
            set { index = value; }
        }

        private String uid;
        public String Uid
        {
            get { return uid; }
            set { uid = value; }
        }
    }
}
