/*
 * A PostSharp aspect logs entry, exit and exceptions of each method it is applied to, each through
 * the Logger singleton's info or error call. Arguments are passed in an ArgumentsWrapper, so the
 * argument list becomes text only when that object is converted to a string.
 */
using System;
using System.Linq;
using System.Text;
using PostSharp.Aspects;

namespace Aspect
{
    [Serializable]
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public sealed class LogAspectAttribute : OnMethodBoundaryAspect
    {
        public override void OnEntry(MethodExecutionArgs args)
        {
            Logger.getInstance().info("Entering method " + args.Method.DeclaringType + "." + args.Method.Name, new ArgumentsWrapper(args.Arguments));
        }

        public override void OnExit(MethodExecutionArgs args)
        {
            // A null return value is logged as the text "null".
            Logger.getInstance().info("Leaving method " + args.Method.DeclaringType + "." + args.Method.Name, new ArgumentsWrapper(args.Arguments) , " returning " , args.ReturnValue ?? "null");
        }

        public override void OnException(MethodExecutionArgs args)
        {
            Logger.getInstance().error("Error on method " + args.Method.DeclaringType + "." + args.Method.Name, new ArgumentsWrapper(args.Arguments), "\nException: ", args.Exception);
        }
    }

    class ArgumentsWrapper
    {
        public Arguments Arguments { get; private set; }

        public ArgumentsWrapper(Arguments arguments)
        {
            Arguments = arguments;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // If any argument's ToString throws, the error is swallowed and whatever was built so
            // far is returned, for example just "(".
            try
            {
                // With no arguments the result is an empty string without parentheses; arguments
                // (5, null) give "(5, NULL)".
                if (Arguments.Count > 0)
                {
                    sb.Append("(");
                    sb.Append(String.Join(", ", (from arg in Arguments select (arg != null) ? arg.ToString() : "NULL").ToArray()));
                    sb.Append(")");
                }
            }
            catch (Exception) { }

            return sb.ToString();
        }
    }
}
