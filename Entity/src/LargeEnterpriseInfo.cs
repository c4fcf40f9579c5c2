using System;

namespace Entity
{
    /// <summary>
    /// customFlags and policies are 64-bit masks; their bits are not defined here.
    /// </summary>
    public class LargeEnterpriseInfo
    {
        //Define set of custom flags that will influence supportCenter app.
        public Int64 customFlags {get; set;}

        public Int64 policies { get; set; }

        public string ApplicationTitle { get; set; }

        public CustomMenuInfo customMenu { get; set; }
    }
};
