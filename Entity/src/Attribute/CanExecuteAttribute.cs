using System;

namespace Entity.Attribute
{
    /// <summary>
    /// All methods that needs to be invoked via service or CLI need to be marked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Struct, Inherited = false,
        AllowMultiple = false)]
    public sealed class CanExecuteAttribute : System.Attribute
    {
        /// <summary>
        /// Carries no data; only its presence on a class, struct or method counts, and it is
        /// neither inherited nor repeatable.
        /// </summary>
        public CanExecuteAttribute()
        {

        }
    }
}
