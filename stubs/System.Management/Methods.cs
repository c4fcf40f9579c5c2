// Stand-in for the WMI method providers the code calls: StdRegProv.EnumKey and StdRegProv.GetStringValue
// (served from the real registry through Microsoft.Win32) and Win32_Share.Delete (removes the share from the repository).
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Win32;

namespace System.Management
{
    internal static class Methods
    {
        // class.method -> parameters in WMI ID order; "+" marks an in parameter, "-" an out parameter.
        private static readonly Dictionary<string, string[]> signatures = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "StdRegProv.EnumKey", new[] { "+hDefKey", "+sSubKeyName", "-sNames" } },
            { "StdRegProv.GetStringValue", new[] { "+hDefKey", "+sSubKeyName", "+sValueName", "-sValue" } },
            { "Win32_Share.Delete", new string[0] },
        };

        private static string[] Signature(string className, string methodName)
        {
            string[] signature;
            if (!signatures.TryGetValue(className + "." + methodName, out signature))
            {
                throw new ManagementException("Invalid method ");
            }
            return signature;
        }

        internal static ManagementBaseObject InParameters(string ns, string className, string methodName)
        {
            if (Repository.Load().FindClass(ns, className) == null)
            {
                throw new ManagementException("Not found ");
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (string parameter in Signature(className, methodName))
            {
                if (parameter[0] == '+')
                {
                    values[parameter.Substring(1)] = null;
                }
            }
            return new ManagementBaseObject(ns, "__PARAMETERS", values);
        }

        // InvokeMethod(name, object[]): in parameters taken from args by position, out parameters written back there.
        internal static object Invoke(ManagementObject target, string methodName, object[] args)
        {
            Bind(target);
            string[] signature = Signature(target.ClassName, methodName);
            ManagementBaseObject inParameters = InParameters(target.Namespace, target.ClassName, methodName);
            for (int i = 0; i < signature.Length && args != null && i < args.Length; i++)
            {
                if (signature[i][0] == '+')
                {
                    inParameters[signature[i].Substring(1)] = args[i];
                }
            }
            ManagementBaseObject outParameters = Invoke(target, methodName, inParameters);
            for (int i = 0; i < signature.Length && args != null && i < args.Length; i++)
            {
                if (signature[i][0] == '-')
                {
                    args[i] = outParameters[signature[i].Substring(1)];
                }
            }
            return outParameters["ReturnValue"];
        }

        // An unknown class or object path is "Not found " before any method is looked at.
        private static void Bind(ManagementObject target)
        {
            if (Repository.Load().FindClass(target.Namespace, target.ClassName) == null)
            {
                throw new ManagementException("Not found ");
            }
            if (target.ObjectPath != null)
            {
                // Binds the object path to its instance; throws "Not found " when there is none.
                IDictionary<string, object> instance = target.Values;
            }
        }

        internal static ManagementBaseObject Invoke(ManagementObject target, string methodName, ManagementBaseObject inParameters)
        {
            Bind(target);
            Signature(target.ClassName, methodName);
            Dictionary<string, object> result = new Dictionary<string, object>();
            string method = target.ClassName + "." + methodName;
            if (string.Equals(method, "StdRegProv.EnumKey", StringComparison.OrdinalIgnoreCase))
            {
                using (RegistryKey key = OpenKey(inParameters["hDefKey"], inParameters["sSubKeyName"]))
                {
                    // A key with no subkeys gives an empty array here, whereas the real
                    // StdRegProv.EnumKey returns sNames as null.
                    result["sNames"] = key == null ? null : key.GetSubKeyNames();
                    result["ReturnValue"] = key == null ? 2u : 0u;
                }
            }
            else if (string.Equals(method, "StdRegProv.GetStringValue", StringComparison.OrdinalIgnoreCase))
            {
                using (RegistryKey key = OpenKey(inParameters["hDefKey"], inParameters["sSubKeyName"]))
                {
                    string name = (string)inParameters["sValueName"];
                    object value = key == null ? null : key.GetValue(name);
                    result["sValue"] = value as string;
                    // 2 = key missing, 1 = value missing (ERROR_FILE_NOT_FOUND as WMI reports it), type mismatch = WBEM_E_TYPE_MISMATCH.
                    result["ReturnValue"] = key == null ? 2u : value == null ? 1u : value is string ? 0u : 2147749893u;
                }
            }
            else
            {
                // Only the repository file changes and no share on the machine is removed, unlike
                // the real Win32_Share.Delete.
                DeleteShare(target);
                result["ReturnValue"] = 0u;
            }
            return new ManagementBaseObject(target.Namespace, "__PARAMETERS", result);
        }

        private static RegistryKey OpenKey(object hDefKey, object subKeyName)
        {
            RegistryHive hive;
            switch (hDefKey == null ? 0x80000002u : Convert.ToUInt32(hDefKey))
            {
                case 0x80000000u: hive = RegistryHive.ClassesRoot; break;
                case 0x80000001u: hive = RegistryHive.CurrentUser; break;
                case 0x80000003u: hive = RegistryHive.Users; break;
                case 0x80000005u: hive = RegistryHive.CurrentConfig; break;
                default: hive = RegistryHive.LocalMachine; break;
            }
            RegistryKey root = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
            return string.IsNullOrEmpty((string)subKeyName) ? root : root.OpenSubKey((string)subKeyName);
        }

        // Win32_Share.Delete: the instance's element leaves the repository file.
        private static void DeleteShare(ManagementObject target)
        {
            object name = target["Name"];
            Repository repository = Repository.Load();
            WmiClass shares = repository.FindClass(target.Namespace, target.ClassName);
            WmiInstance instance = shares == null ? null : shares.Instances.Find(i =>
                string.Equals(Convert.ToString(i.Values["Name"]), Convert.ToString(name), StringComparison.OrdinalIgnoreCase));
            if (instance == null)
            {
                throw new ManagementException("Not found ");
            }
            XText indent = instance.Element.PreviousNode as XText;
            if (indent != null && indent.Value.Trim().Length == 0)
            {
                indent.Remove();
            }
            instance.Element.Remove();
            repository.Save();
        }
    }
}
