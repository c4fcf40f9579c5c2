/*
 * Marker attribute for methods; it takes no data, applies at most once and is not inherited.
 */
using System;

namespace Entity.Attribute
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public sealed class UacMethodAttribute : System.Attribute
    {
        public UacMethodAttribute()
        {

        }
    }
}
