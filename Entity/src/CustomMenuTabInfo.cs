/*
 * One tab in CustomMenuInfo.Tabs, grouping CustomMenuItemInfo entries under a label, icon and
 * description.
 */
using System.Collections.Generic;

namespace Entity
{
    public class CustomMenuTabInfo
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string IconPath { get; set; }
        public string Description { get; set; }
        public List<CustomMenuItemInfo> MenuItems { get; set; }
    }
}
