using System;

namespace Entity.Attribute
{
    /// <summary>
    /// All methods that needs to execute on HOSTWOW are marked with this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public sealed class Requires32BitModeAttribute : System.Attribute
    {
        /// <summary>
        /// The name of the method needs to be invoked to determine if this method can be called or not.
        /// </summary>
        public string ConditionalMethod { get; set; }
    }
}
