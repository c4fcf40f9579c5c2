/*
 * Root of a custom menu, holding its tabs, an error flag and a logo path.
 */
using System.Collections.Generic;

namespace Entity
{
    public class CustomMenuInfo
    {
        public List<CustomMenuTabInfo> Tabs { get; set; }
        public bool HasErrors { get; set; }
        public string LogoPath { get; set; }
    }
}
