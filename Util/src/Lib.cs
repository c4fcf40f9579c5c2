using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

/// <summary>
/// Calls a public static method of a controller by name.
/// </summary>
public static class Lib
{
    /// <summary>
    /// Resolves namespaceName.className in the assembly named namespaceName and invokes its public
    /// static method with the given arguments; returns its result, null for a void method. An
    /// exception of the method is rethrown as it is, not wrapped.
    /// </summary>
    public static List<Dictionary<string, string>> InvokeMethod(string namespaceName, string className, string methodName, object[] parameters)
    {
        Type type = Type.GetType(namespaceName + "." + className + "," + namespaceName, true);
        MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
        if (method == null)
        {
            throw new MissingMethodException(type.FullName, methodName);
        }
        try
        {
            return method.Invoke(null, parameters) as List<Dictionary<string, string>>;
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }
}
