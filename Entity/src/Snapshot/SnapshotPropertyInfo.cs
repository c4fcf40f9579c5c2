/*
 * Name with base and current values; IsDifferent is computed from them, and its setter discards
 * any assignment.
 */
namespace Entity.Snapshot
{
    public class SnapshotPropertyInfo
    {
        public string PropertyName { get; set; }
        public string BaseValue { get; set; }
        public string CurrentValue { get; set; }
        public bool IsDifferent
        {
            get
            {
                return !StringUtil.Equals(BaseValue, CurrentValue);
            }
            set { }
        }
    }
}
