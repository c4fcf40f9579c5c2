/*
 * Represents one snapshot device as a list of named properties, each with a base and a current
 * value. GetPropertyByName does the search, and both setters reuse it to update a found property,
 * or else create the list lazily and append a new one. ClearCurrentValues blanks only the current
 * values, so a fresh reading can be compared against the kept base values.
 */
using System.Collections.Generic;


namespace Entity.Snapshot
{
    public class SnapshotDeviceInfo
    {
        public string DeviceId { get; set; }
        public string DeviceTypeName { get; set; }
        public List<SnapshotPropertyInfo> Properties { get; set; }

        /// <summary>
        /// Returns the first match in list order; a null or empty name, or a missing list, yields
        /// null.
        /// </summary>
        public SnapshotPropertyInfo GetPropertyByName(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            if (Properties != null)
            {
                foreach (var property in Properties)
                {
                    if (StringUtil.Equals(property.PropertyName, propertyName))
                    {
                        return property;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A null or empty name never matches, so each such call appends another entry.
        /// </summary>
        public void SetPropertyBaseValue(string propertyName, string value)
        {
            var property = GetPropertyByName(propertyName);
            if (property != null)
            {
                property.BaseValue = value;
            }
            else
            {
                if (Properties == null)
                {
                    Properties = new List<SnapshotPropertyInfo>();
                }

                // A new property gets the value as both base and current, so it begins with base
                // equal to current.
                Properties.Add(new SnapshotPropertyInfo { PropertyName = propertyName, CurrentValue = value, BaseValue = value });
            }
        }

        public void SetPropertyValue(string propertyName, string value)
        {
            var property = GetPropertyByName(propertyName);
            if (property != null)
            {
                property.CurrentValue = value;
            }
            else
            {
                if (Properties == null)
                {
                    Properties = new List<SnapshotPropertyInfo>();
                }

                // A new property gets an empty base, so IsDifferent compares this value against an
                // empty string.
                Properties.Add(new SnapshotPropertyInfo { PropertyName = propertyName, CurrentValue = value, BaseValue = "" });
            }
        }
        public void ClearCurrentValues()
        {
            if (Properties != null)
            {
                foreach (var property in Properties)
                {
                    // Base values stay, so after clearing, each property compares its base against
                    // an empty string.
                    property.CurrentValue = "";
                }
            }
        }
    }
}
