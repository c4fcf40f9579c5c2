/*
 * Acts as a command-line entry point that dispatches on the first argument. "-initialize" and
 * "-finalize" go to WMIController. The Namespace marker goes to Lib.InvokeMethod through
 * CallMethod, relaunching elevated when a method carries UacMethodAttribute. A controller name
 * goes through reflection over LSCController.dll, relaunching as LSCService32.exe when
 * Requires32BitModeAttribute applies. Before dispatch, an APPDATA= argument is decoded from Base64
 * into Util.AppDataPath and removed from args, and it is appended again for any relaunch. Results
 * go to standard output as key:::value lines or one encoded JSON line, and failures print
 * "ERROR:::" lines.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using LSCController;
using Entity;
using System.Collections.Generic;
using System.Linq;
using Entity.Attribute;

namespace LSCService
{
    public static class Service
    {
        private const string INITIALIZE = "-initialize";
        private const string FINALIZE = "-finalize";
        private const string NAMESPACE = "LSCController";
        private const string SYSTEM_CONTROLLER = "SystemController";
        private const string SECURITY_CONTROLLER = "SecurityController";
        private const string CHECKUP_CONTROLLER = "CheckupController";
        private const string SUPPORT_CONTROLLER = "SupportController";
        private const string DIAG_CONTROLLER = "DiagController";
        private const string ACTIONS = "Actions";
        private const string UPDATE_STATUS = "UpdateStatus";

        private static void Main(string[] args)
        {
            try
            {
                // Only the "Actions UpdateStatus" command, matched case-insensitively, must first
                // pass CheckDlls.Check. On failure the process returns without printing anything.
                if (args != null && args.Length > 1 && args[0].Equals(ACTIONS, StringComparison.InvariantCultureIgnoreCase) && args[1].Equals(UPDATE_STATUS, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!CheckDlls.Check())
                    {
                        return;
                    }
                }
                init(args);
            }
            catch (Exception e)
            {
                CheckDlls.TryLog(e);
                // preciso logar o erro aqui
            }
        }

        /// <summary>
        /// Not inlined, so the LSCController types used here are resolved when init is first
        /// compiled and called, which happens inside Main's try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void init(string[] args)
        {
            try
            {
                Logger.getInstance().info("Init",
                                          NAMESPACE,
                                          args);

                if (args != null && args.Length > 0)
                {
                    string arg;
                    // The APPDATA= argument may sit at any position and the first match is used.
                    // Every such argument is then removed, so args[0] is the command. If APPDATA=
                    // was the only argument, args becomes empty, and args[0] throws into the outer
                    // catch.
                    var appdataArg = Array.Find(args, x => x.Contains("APPDATA="));
                    args = Array.FindAll(args, x => !x.Contains("APPDATA="));
                    if (!string.IsNullOrEmpty(appdataArg))
                    {
                        // The offset 8 is the length of "APPDATA="; the rest of that argument is
                        // Base64 and is decoded as UTF-8.
                        Util.AppDataPath = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(appdataArg.Substring(appdataArg.IndexOf("APPDATA=") + 8)));
                    }

                    arg = args[0];

                    if (StringUtil.Equals(arg,INITIALIZE))
                    {
                        WMIController.Initialize();
                    }
                    else if (StringUtil.Equals(arg, FINALIZE))
                    {
                        WMIController.Finalize();
                    }
                    else if (StringUtil.Equals(arg, MethodType.Namespace.ToString()))
                    {
                        try
                        {
                            CallMethod(NAMESPACE, args);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("ERROR:::" + e.Message);
                            ErrorHandler.getInstance().Handle(e);
                        }
                    }
                    else if (IsController(arg))
                    {
                        try
                        {
                            CallControllerMethod(args);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("ERROR:::" + e.Message);
                            ErrorHandler.getInstance().Handle(e);
                        }
                    }
                    else
                    {
                        Console.WriteLine("ERROR:::MethodType not equal a WMI.");
                    }
                }
                else
                {
                    Console.WriteLine("ERROR:::No args was passed.");                    
                }
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
            // Logged even after a handled error, with args already stripped of APPDATA=.
            Logger.getInstance().info("End",
                                      NAMESPACE,
                                      args);
        }

        public static bool IsController(string arg)
        {
            bool isController = false;
            // Case-sensitive match, like the other comparisons here which go through
            // StringUtil.Equals.
            switch (arg)
            {
                case SYSTEM_CONTROLLER:
                case SECURITY_CONTROLLER:
                case CHECKUP_CONTROLLER:
                case SUPPORT_CONTROLLER:
                case DIAG_CONTROLLER:
                case ACTIONS:
                    isController = true;
                    break;
            }

            return isController;
        }

        /// <summary>
        /// Expects args as controller type name, method name, then string parameters. It takes the
        /// first type in LSCController.dll whose simple name matches args[0], from any namespace.
        /// For example, "SystemController GetInfo a b" looks for GetInfo(string, string) and calls
        /// it with ["a","b"]. With only two args, classArgs stays null and the parameterless
        /// overload is chosen.
        /// </summary>
        public static void CallControllerMethod(string[] args)
        {
            string path = Util.LSCAppPath;
            path = System.IO.Path.Combine(path, "LSCController.dll");
            Assembly assembly = Assembly.LoadFile(path);
            var controllerType = assembly.GetTypes().Where(p => StringUtil.Equals(p.Name, args[0])).FirstOrDefault();

            string[] classArgs = null;
            if (args.Length > 2)
            {
                classArgs = new string[args.Length - 2];
                for (int i = 2; i < args.Length; i++)
                {
                    classArgs[i - 2] = args[i];
                }
            }

            Type[] types = new Type[args.Length - 2];
            for (int i = 0; i < args.Length - 2; i++)
            {
                types[i] = typeof(string);
            }

            var method = controllerType.GetMethod(args[1], types);

            // A 32-bit run forwards the original args, the APPDATA= argument last, to the 32-bit
            // executable, which repeats this dispatch in its own process.
            var execIn32Bits = MustExecuteIn32Bits(method);
            if (execIn32Bits)
            {
                CallControllerMethodIn32Bits(args);
            }
            else
            {
                var instance = Activator.CreateInstance(controllerType);
                var result = method.Invoke(instance, classArgs);
                // The return value is serialized to JSON, logged unencoded, then printed as one
                // line passed through Util.ConvertToBase64.
                string json = JsonUtil.ToJson<object>(result);
                Logger.getInstance().info("Controller: " + args[1] + " JSON: " + json);
                string output = EncodeOutput(json);
                Console.WriteLine(output);
            }
        }

        /// <summary>
        /// The 32-bit process prints its own encoded result, which is echoed here unchanged.
        /// Standard output is read to the end before WaitForExit so the child cannot block on a
        /// full pipe.
        /// </summary>
        private static void CallControllerMethodIn32Bits(string[] args)
        {
            var result = string.Empty;

            System.Diagnostics.ProcessStartInfo pri = new System.Diagnostics.ProcessStartInfo();
            pri.FileName = System.IO.Path.Combine(Util.LSCAppPath, "LSCService32.exe");
            pri.Arguments = string.Join(" ", WithAppDataArgument(args).Select(QuoteArgument));
            pri.CreateNoWindow = false;
            pri.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            pri.UseShellExecute = false;
            pri.RedirectStandardOutput = true;

            using (var pro = System.Diagnostics.Process.Start(pri))
            {
                result = pro.StandardOutput.ReadToEnd();
                pro.WaitForExit();
            }

            Console.WriteLine(result);
        }

        /// <summary>
        /// The args with this process's APPDATA= argument, which init removed from them, added last.
        /// </summary>
        private static string[] WithAppDataArgument(string[] args)
        {
            // Environment.GetCommandLineArgs puts the program path first, hence Skip(1).
            return args.Concat(Environment.GetCommandLineArgs().Skip(1).Where(x => x.Contains("APPDATA="))).ToArray();
        }

        /// <summary>
        /// Quotes for the Windows command-line parsing rules. Backslashes before a quote are
        /// doubled and the quote is escaped, and trailing backslashes are doubled because the
        /// closing quote follows. For example, a "b" becomes "a \"b\"", and X\My Dir\ becomes "X\My
        /// Dir\\". An empty argument becomes "".
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return "\"\"";
            }
            if (arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return arg;
            }
            string escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// A ConditionalMethod must be a public parameterless method on the same controller type.
        /// It is invoked on a fresh instance, and only a boolean true forces the 32-bit run. A null
        /// method, such as an unmatched name, gives false.
        /// </summary>
        private static bool MustExecuteIn32Bits(MethodInfo method)
        {
            bool execIn32Bits = false;
            if (method != null)
            {
                var attributes = method.GetCustomAttributes(typeof(Requires32BitModeAttribute), false);
                // The attribute only matters in a 64-bit process (8-byte pointers); a 32-bit
                // process runs the method in place, and so does the x86 build where its host runs
                // it with 8-byte pointers, so it never starts itself again.
                if (attributes != null && attributes.Length > 0 && IntPtr.Size == 8 && !IsX86Build())
                {
                    var attribute = (Requires32BitModeAttribute)attributes[0];
                    if (string.IsNullOrEmpty(attribute.ConditionalMethod))
                    {
                        execIn32Bits = true;
                    }
                    else
                    {
                        var conditionalMethodInfo = method.DeclaringType.GetMethod(attribute.ConditionalMethod);
                        var conditionalInstance = Activator.CreateInstance(method.DeclaringType);
                        var conditionalResult = conditionalMethodInfo.Invoke(conditionalInstance, null);
                        if (conditionalResult is bool && (bool)conditionalResult)
                        {
                            execIn32Bits = true;
                        }
                    }
                }
            }
            return execIn32Bits;
        }

        /// <summary>
        /// Reads the Required32Bit flag from this module's PE header, which is set in an x86-only
        /// build.
        /// </summary>
        private static bool IsX86Build()
        {
            PortableExecutableKinds peKind;
            ImageFileMachine machine;
            typeof(Service).Module.GetPEKind(out peKind, out machine);
            return (peKind & PortableExecutableKinds.Required32Bit) != 0;
        }

        public static string EncodeOutput(string output)
        {
            return Util.ConvertToBase64(output);
        }

        /// <summary>
        /// Parameters start at index 3 and are passed as strings. For example, "Namespace
        /// SystemController GetInfo x" calls GetInfo with ["x"].
        /// </summary>
        public static void CallMethod(string namespaceName, string[] args)
        {
            List<Dictionary<string, string>> result = null;
            string controllerName = args[1];
            string methodName = args[2];
            List<object> parameters = new List<object>();
            for (int i = 3; i < args.Length; i++)
            {
                parameters.Add(args[i]);
            }
            if (MustLaunchLSCServiceAsAdministrator(namespaceName, controllerName, methodName))
            {
                // A new elevated copy gets the full args, including the Namespace marker and the
                // APPDATA= argument, and this process prints nothing itself.
                Util.RunAsAdministrator(System.IO.Path.Combine(Util.LSCAppPath, "LSCService.exe"), WithAppDataArgument(args));
            }
            else
            {
                result = Lib.InvokeMethod(namespaceName, controllerName, methodName, parameters.ToArray());
                FormatOutput(result, true);
            }
        }

        /// <summary>
        /// Prints one "key:::value" line per pair across all dictionaries, encoding the value when
        /// encoded is true. A null result prints nothing.
        /// </summary>
        private static void FormatOutput(List<Dictionary<string, string>> result, bool encoded)
        {
            if (result != null)
            {
                foreach (Dictionary<string, string> dict in result)
                {
                    foreach (KeyValuePair<string, string> pair in dict)
                    {
                        if (encoded)
                        {
                            Console.WriteLine("{0}:::{1}", pair.Key, EncodeOutput(pair.Value));
                        }
                        else
                        {
                            Console.WriteLine("{0}:::{1}", pair.Key, pair.Value);
                        }
                    }
                }
            }
        }

        private static bool MustLaunchLSCServiceAsAdministrator(string controllerNamespace, string controllerName, string methodName)
        {
            // Relaunches only when elevation is required and the process is not already elevated,
            // so the elevated copy runs the method itself instead of relaunching again.
            return AdministratorPrivilegesRequired(controllerNamespace, controllerName, methodName) && !Util.RunningAsAdministrator();
        }

        private static bool AdministratorPrivilegesRequired(string controllerNamespace, string controllerName, string methodName)
        {
            bool privilegesRequired = false;
            try
            {
                // Builds an assembly-qualified name such as
                // "LSCController.SystemController,LSCController". If the type or method cannot be
                // resolved, the null dereference is caught and no elevation is requested.
                Type controllerType = Type.GetType(controllerNamespace + "." + controllerName + "," + controllerNamespace);
                MethodInfo m = controllerType.GetMethod(methodName);
                var attributes = m.GetCustomAttributes(typeof(UacMethodAttribute), false);
                privilegesRequired = attributes != null && attributes.Length > 0;
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
            return privilegesRequired;
        }
    }    
}
