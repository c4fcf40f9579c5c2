// Stand-in for the WMI repository of a Windows machine: the classes and instances of the XML file named by
// LSC_WMI_REPOSITORY (default: wmi-repository.xml beside this assembly), read by the System.Management stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace System.Management
{
    internal class Repository
    {
        internal const string DefaultNamespace = "root\\CIMV2";

        internal readonly string FilePath;
        internal readonly XDocument Document;
        private readonly List<WmiClass> classes = new List<WmiClass>();

        private Repository(string filePath)
        {
            FilePath = filePath;
            Document = File.Exists(filePath) ? XDocument.Load(filePath, LoadOptions.PreserveWhitespace) : new XDocument(new XElement("wmi"));
            foreach (XElement element in Document.Root.Elements("class"))
            {
                classes.Add(new WmiClass(element));
            }
        }

        internal static Repository Load()
        {
            string path = Environment.GetEnvironmentVariable("LSC_WMI_REPOSITORY");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(Repository).Assembly.Location), "wmi-repository.xml");
            }
            return new Repository(path);
        }

        internal void Save()
        {
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(FilePath, new System.Xml.XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                Document.Save(writer);
            }
        }

        // "\\MACHINE\root\default", "root/cimv2", "" -> "root\default", "root\cimv2", "root\CIMV2"
        internal static string NormalizeNamespace(string ns)
        {
            if (string.IsNullOrEmpty(ns))
            {
                return DefaultNamespace;
            }
            ns = ns.Replace('/', '\\');
            // The machine name is dropped, so a remote path such as \\SERVER\root\cimv2 reads this
            // local file, whereas the real library connects to that machine.
            if (ns.StartsWith("\\\\"))
            {
                int end = ns.IndexOf('\\', 2);
                ns = end < 0 ? string.Empty : ns.Substring(end);
            }
            ns = ns.Trim('\\', ' ');
            return ns.Length == 0 ? DefaultNamespace : ns;
        }

        // Splits "root\cimv2:Win32_Share.Name=\"x\"" into namespace and relative path.
        internal static string SplitNamespace(string path, ref string ns)
        {
            if (path == null)
            {
                return string.Empty;
            }
            int stop = path.IndexOfAny(new[] { '=', '"' });
            int colon = path.IndexOf(':');
            if (colon >= 0 && (stop < 0 || colon < stop))
            {
                ns = path.Substring(0, colon);
                return path.Substring(colon + 1);
            }
            return path;
        }

        internal static string SplitNamespace(string path)
        {
            string ns = null;
            return SplitNamespace(path, ref ns);
        }

        internal static string ScopeOf(string scope, string path)
        {
            string ns = scope;
            SplitNamespace(path, ref ns);
            return ns;
        }

        internal static string PathClassName(string relativePath)
        {
            int stop = relativePath.IndexOfAny(new[] { '.', '=' });
            return (stop < 0 ? relativePath : relativePath.Substring(0, stop)).Trim();
        }

        internal static bool SameNamespace(string a, string b)
        {
            return string.Equals(NormalizeNamespace(a), NormalizeNamespace(b), StringComparison.OrdinalIgnoreCase);
        }

        internal WmiClass FindClass(string ns, string className)
        {
            WmiClass found = classes.FirstOrDefault(c => SameNamespace(c.Namespace, ns) && string.Equals(c.Name, className, StringComparison.OrdinalIgnoreCase));
            if (found == null && string.Equals(className, "StdRegProv", StringComparison.OrdinalIgnoreCase)
                && (SameNamespace(ns, "root\\default") || SameNamespace(ns, DefaultNamespace)))
            {
                found = new WmiClass(new XElement("class", new XAttribute("namespace", NormalizeNamespace(ns)), new XAttribute("name", "StdRegProv")));
            }
            return found;
        }

        // Object path "Class.Key=\"value\",Key2=3" or "Class=@": the properties of the one matching instance, or null.
        internal IDictionary<string, object> FindInstance(string ns, string relativePath)
        {
            WmiInstance instance = FindInstanceEntry(ns, relativePath);
            return instance == null ? null : instance.Values;
        }

        internal WmiInstance FindInstanceEntry(string ns, string relativePath)
        {
            WmiClass wmiClass = FindClass(ns, PathClassName(relativePath));
            if (wmiClass == null)
            {
                return null;
            }
            Dictionary<string, string> keys = ParseKeys(relativePath);
            foreach (WmiInstance instance in wmiClass.Instances)
            {
                bool match = true;
                foreach (KeyValuePair<string, string> key in keys)
                {
                    object value;
                    if (!instance.Values.TryGetValue(key.Key, out value) || value == null
                        || !string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), key.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        match = false;
                    }
                }
                if (match && (keys.Count > 0 || relativePath.EndsWith("=@") || wmiClass.Instances.Count == 1))
                {
                    return instance;
                }
            }
            return null;
        }

        private static Dictionary<string, string> ParseKeys(string relativePath)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int dot = relativePath.IndexOf('.');
            if (dot < 0)
            {
                return keys;
            }
            string text = relativePath.Substring(dot + 1);
            int i = 0;
            while (i < text.Length)
            {
                int eq = text.IndexOf('=', i);
                if (eq < 0)
                {
                    break;
                }
                string name = text.Substring(i, eq - i).Trim();
                i = eq + 1;
                StringBuilder value = new StringBuilder();
                if (i < text.Length && text[i] == '"')
                {
                    i++;
                    while (i < text.Length && text[i] != '"')
                    {
                        if (text[i] == '\\' && i + 1 < text.Length)
                        {
                            i++;
                        }
                        value.Append(text[i]);
                        i++;
                    }
                    i++;
                }
                else
                {
                    while (i < text.Length && text[i] != ',')
                    {
                        value.Append(text[i]);
                        i++;
                    }
                }
                keys[name] = value.ToString().Trim();
                while (i < text.Length && (text[i] == ',' || text[i] == ' '))
                {
                    i++;
                }
            }
            return keys;
        }
    }

    internal class WmiInstance
    {
        internal XElement Element;
        internal Dictionary<string, object> Values;
    }

    internal class WmiClass
    {
        internal readonly string Namespace;
        internal readonly string Name;
        internal readonly string Error;
        internal readonly XElement Element;
        // Property name (declared spelling) -> CIM type; undeclared instance attributes are strings.
        internal readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<string> PropertyNames = new List<string>();
        internal readonly List<WmiInstance> Instances = new List<WmiInstance>();

        internal WmiClass(XElement element)
        {
            Element = element;
            Namespace = Repository.NormalizeNamespace((string)element.Attribute("namespace"));
            Name = (string)element.Attribute("name");
            Error = (string)element.Attribute("error");
            foreach (XElement property in element.Elements("property"))
            {
                AddProperty((string)property.Attribute("name"), ((string)property.Attribute("type") ?? "string").Trim().ToLowerInvariant());
            }
            foreach (XElement instance in element.Elements("instance"))
            {
                foreach (XAttribute attribute in instance.Attributes())
                {
                    AddProperty(attribute.Name.LocalName, "string");
                }
            }
            foreach (XElement instance in element.Elements("instance"))
            {
                Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string name in PropertyNames)
                {
                    values[name] = null;
                }
                foreach (XAttribute attribute in instance.Attributes())
                {
                    values[attribute.Name.LocalName] = Cim.Parse(Types[attribute.Name.LocalName], attribute.Value, Name + "." + attribute.Name.LocalName);
                }
                Instances.Add(new WmiInstance { Element = instance, Values = values });
            }
        }

        private void AddProperty(string name, string type)
        {
            if (!Types.ContainsKey(name))
            {
                Types[name] = type;
                PropertyNames.Add(name);
            }
        }

        // The instances matching where (null = all), with only the given columns (null = all), as ManagementObjects.
        internal List<ManagementObject> Select(List<string> columns, Func<IDictionary<string, object>, bool> where)
        {
            if (Error != null)
            {
                throw new ManagementException(Error + " ");
            }
            List<ManagementObject> result = new List<ManagementObject>();
            foreach (WmiInstance instance in Instances)
            {
                if (where != null && !where(instance.Values))
                {
                    continue;
                }
                Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string name in columns ?? PropertyNames)
                {
                    values[name] = instance.Values[name];
                }
                result.Add(new ManagementObject(Namespace, Name, values));
            }
            return result;
        }
    }

    // CIM types of the repository file and the .NET types WMI hands out for them.
    internal static class Cim
    {
        internal static object Parse(string type, string text, string where)
        {
            if (type.EndsWith("[]"))
            {
                string itemType = type.Substring(0, type.Length - 2);
                if (itemType == "uint8")
                {
                    return Convert.FromBase64String(text.Trim());
                }
                string[] parts = text.Length == 0 ? new string[0] : text.Split('|');
                Array array = Array.CreateInstance(ClrType(itemType, where), parts.Length);
                for (int i = 0; i < parts.Length; i++)
                {
                    array.SetValue(Parse(itemType, parts[i], where), i);
                }
                return array;
            }
            CultureInfo c = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "string":
                case "datetime":
                    return text;
                case "boolean":
                    return text.Trim() == "1" || string.Equals(text.Trim(), "true", StringComparison.OrdinalIgnoreCase);
                case "uint8": return byte.Parse(text, c);
                case "sint8": return sbyte.Parse(text, c);
                case "uint16": return ushort.Parse(text, c);
                case "sint16": return short.Parse(text, c);
                case "uint32": return uint.Parse(text, c);
                case "sint32": return int.Parse(text, c);
                case "uint64": return ulong.Parse(text, c);
                case "sint64": return long.Parse(text, c);
                case "real32": return float.Parse(text, c);
                case "real64": return double.Parse(text, c);
            }
            throw new FormatException("WMI repository: unknown type '" + type + "' for " + where);
        }

        private static Type ClrType(string type, string where)
        {
            switch (type)
            {
                case "string":
                case "datetime": return typeof(string);
                case "boolean": return typeof(bool);
                case "uint8": return typeof(byte);
                case "sint8": return typeof(sbyte);
                case "uint16": return typeof(ushort);
                case "sint16": return typeof(short);
                case "uint32": return typeof(uint);
                case "sint32": return typeof(int);
                case "uint64": return typeof(ulong);
                case "sint64": return typeof(long);
                case "real32": return typeof(float);
                case "real64": return typeof(double);
            }
            throw new FormatException("WMI repository: unknown type '" + type + "' for " + where);
        }
    }
}
