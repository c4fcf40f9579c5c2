// Stand-in for PostSharp's PostSharp.Aspects (OnMethodBoundaryAspect, MethodExecutionArgs, Arguments):
// only what Aspect uses. No weaver runs, so the aspect's methods are never called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace PostSharp.Aspects
{
    /// <summary>
    /// PostSharp's class also offers OnSuccess, which this one lacks.
    /// </summary>
    [Serializable]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public virtual void OnEntry(MethodExecutionArgs args)
        {
        }

        public virtual void OnExit(MethodExecutionArgs args)
        {
        }

        public virtual void OnException(MethodExecutionArgs args)
        {
        }
    }

    public class MethodExecutionArgs
    {
        public MethodBase Method { get; set; }

        public Arguments Arguments { get; set; }

        public object ReturnValue { get; set; }

        public Exception Exception { get; set; }
    }

    public class Arguments : IEnumerable<object>
    {
        private readonly object[] values;

        public Arguments(params object[] values)
        {
            this.values = values ?? new object[0];
        }

        public int Count
        {
            get { return values.Length; }
        }

        public IEnumerator<object> GetEnumerator()
        {
            return ((IEnumerable<object>)values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
