/*
 * One entry of CustomMenuTabInfo.MenuItems; command and parameters are plain strings, and HasError
 * marks this item alone.
 */
namespace Entity
{
    public class CustomMenuItemInfo
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
        public string IconPath { get; set; }
        public string Command { get; set; }
        public string Parameters { get; set; }
        public bool HasError { get; set; }
    }
}
