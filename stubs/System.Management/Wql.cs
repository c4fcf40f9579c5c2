// Stand-in for the WMI query engine: evaluates the WQL subset the code writes
// (SELECT */columns FROM class [WHERE =, <>, !=, <, >, <=, >=, IS [NOT] NULL, LIKE, NOT, AND, OR, parentheses]).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace System.Management
{
    internal class Wql
    {
        private readonly List<string> tokens = new List<string>();
        // Parallel to tokens: true when the token was a quoted string.
        private readonly List<bool> quoted = new List<bool>();
        private int position;
        private WmiClass wmiClass;

        internal static List<ManagementObject> Run(string ns, string query)
        {
            return new Wql(query).Execute(ns);
        }

        private Wql(string query)
        {
            Tokenize(query ?? string.Empty);
        }

        private static ManagementException InvalidQuery()
        {
            return new ManagementException("Invalid query ");
        }

        private void Tokenize(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char ch = text[i];
                if (char.IsWhiteSpace(ch))
                {
                    i++;
                }
                else if (ch == '\'' || ch == '"')
                {
                    StringBuilder value = new StringBuilder();
                    i++;
                    while (i < text.Length && text[i] != ch)
                    {
                        if (text[i] == '\\' && i + 1 < text.Length)
                        {
                            i++;
                        }
                        value.Append(text[i]);
                        i++;
                    }
                    if (i >= text.Length)
                    {
                        throw InvalidQuery();
                    }
                    i++;
                    tokens.Add(value.ToString());
                    quoted.Add(true);
                }
                else if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '.' || ch == '$')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '-' || text[i] == '.' || text[i] == '$'))
                    {
                        i++;
                    }
                    tokens.Add(text.Substring(start, i - start));
                    quoted.Add(false);
                }
                else if ((ch == '<' || ch == '>' || ch == '!') && i + 1 < text.Length && (text[i + 1] == '=' || (ch == '<' && text[i + 1] == '>')))
                {
                    tokens.Add(text.Substring(i, 2));
                    quoted.Add(false);
                    i += 2;
                }
                else if ("=<>(),*".IndexOf(ch) >= 0)
                {
                    tokens.Add(ch.ToString());
                    quoted.Add(false);
                    i++;
                }
                else
                {
                    throw InvalidQuery();
                }
            }
        }

        private bool AtKeyword(string keyword)
        {
            return position < tokens.Count && !quoted[position] && string.Equals(tokens[position], keyword, StringComparison.OrdinalIgnoreCase);
        }

        private void Expect(string keyword)
        {
            if (!AtKeyword(keyword))
            {
                throw InvalidQuery();
            }
            position++;
        }

        private string Name()
        {
            if (position >= tokens.Count || quoted[position] || !(char.IsLetter(tokens[position][0]) || tokens[position][0] == '_'))
            {
                throw InvalidQuery();
            }
            return tokens[position++];
        }

        private string Property()
        {
            string name = Name();
            if (!wmiClass.Types.ContainsKey(name))
            {
                throw InvalidQuery();
            }
            return name;
        }

        private List<ManagementObject> Execute(string ns)
        {
            // A query that is not a SELECT, such as ASSOCIATORS OF or REFERENCES OF, fails here
            // with Invalid query in this stub, whereas WMI runs those statements.
            Expect("SELECT");
            List<string> columnNames = null;
            if (AtKeyword("*"))
            {
                position++;
            }
            else
            {
                columnNames = new List<string> { Name() };
                while (AtKeyword(","))
                {
                    position++;
                    columnNames.Add(Name());
                }
            }
            Expect("FROM");
            string className = Name();
            wmiClass = Repository.Load().FindClass(ns, className);
            if (wmiClass == null)
            {
                throw new ManagementException("Invalid class ");
            }
            List<string> columns = null;
            if (columnNames != null)
            {
                columns = new List<string>();
                foreach (string column in columnNames)
                {
                    string declared = wmiClass.PropertyNames.FirstOrDefault(p => string.Equals(p, column, StringComparison.OrdinalIgnoreCase));
                    if (declared == null)
                    {
                        throw InvalidQuery();
                    }
                    columns.Add(declared);
                }
            }
            Func<IDictionary<string, object>, bool> where = null;
            if (AtKeyword("WHERE"))
            {
                position++;
                where = Or();
            }
            if (position != tokens.Count)
            {
                throw InvalidQuery();
            }
            return wmiClass.Select(columns, where);
        }

        private Func<IDictionary<string, object>, bool> Or()
        {
            Func<IDictionary<string, object>, bool> left = And();
            while (AtKeyword("OR"))
            {
                position++;
                Func<IDictionary<string, object>, bool> a = left, b = And();
                left = v => a(v) || b(v);
            }
            return left;
        }

        private Func<IDictionary<string, object>, bool> And()
        {
            Func<IDictionary<string, object>, bool> left = Not();
            while (AtKeyword("AND"))
            {
                position++;
                Func<IDictionary<string, object>, bool> a = left, b = Not();
                left = v => a(v) && b(v);
            }
            return left;
        }

        private Func<IDictionary<string, object>, bool> Not()
        {
            if (AtKeyword("NOT"))
            {
                position++;
                Func<IDictionary<string, object>, bool> inner = Not();
                return v => !inner(v);
            }
            if (AtKeyword("("))
            {
                position++;
                Func<IDictionary<string, object>, bool> inner = Or();
                Expect(")");
                return inner;
            }
            return Condition();
        }

        private Func<IDictionary<string, object>, bool> Condition()
        {
            string property = Property();
            if (AtKeyword("IS"))
            {
                position++;
                bool negate = AtKeyword("NOT");
                if (negate)
                {
                    position++;
                }
                Expect("NULL");
                return v => (v[property] == null) != negate;
            }
            if (AtKeyword("LIKE"))
            {
                position++;
                string pattern = Literal();
                return v => v[property] != null && Like(Convert.ToString(v[property], CultureInfo.InvariantCulture), pattern);
            }
            if (position >= tokens.Count || quoted[position])
            {
                throw InvalidQuery();
            }
            string op = tokens[position++];
            if (op == "!=")
            {
                op = "<>";
            }
            // The ISA operator reaches this check and throws Invalid query in this stub, unlike
            // WQL in WMI, which accepts it to test an object's class.
            if (op != "=" && op != "<>" && op != "<" && op != ">" && op != "<=" && op != ">=")
            {
                throw InvalidQuery();
            }
            string literal = Literal();
            return v =>
            {
                int? order = CompareTo(v[property], literal);
                if (order == null)
                {
                    return false;
                }
                switch (op)
                {
                    case "=": return order == 0;
                    case "<>": return order != 0;
                    case "<": return order < 0;
                    case ">": return order > 0;
                    case "<=": return order <= 0;
                    default: return order >= 0;
                }
            };
        }

        private string Literal()
        {
            if (position >= tokens.Count || (!quoted[position] && "=<>(),*".IndexOf(tokens[position][0]) >= 0))
            {
                throw InvalidQuery();
            }
            return tokens[position++];
        }

        // The literal is coerced to the property's CIM type; null or not convertible compares as nothing.
        private static int? CompareTo(object value, string literal)
        {
            if (value == null || value is Array)
            {
                return null;
            }
            if (value is bool)
            {
                bool b;
                if (bool.TryParse(literal.Trim(), out b))
                {
                    return ((bool)value).CompareTo(b);
                }
                decimal n;
                if (decimal.TryParse(literal.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                {
                    return ((bool)value).CompareTo(n != 0);
                }
                return null;
            }
            if (value is string)
            {
                return string.Compare((string)value, literal, StringComparison.OrdinalIgnoreCase);
            }
            double d;
            if (!double.TryParse(literal.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return null;
            }
            if (value is float || value is double)
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(d);
            }
            decimal m;
            if (decimal.TryParse(literal.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out m))
            {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture).CompareTo(m);
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(d);
        }

        // WQL LIKE: % any run, _ one character, case-insensitive.
        private static bool Like(string text, string pattern)
        {
            // Square brackets are compared as plain characters here, so a pattern such as [a-c]%
            // only matches text that literally begins with those five characters, unlike WMI,
            // where [ ] gives a character range or set and ^ inside it negates the set.
            return Like(text.ToUpperInvariant(), 0, pattern.ToUpperInvariant(), 0);
        }

        private static bool Like(string text, int t, string pattern, int p)
        {
            while (p < pattern.Length)
            {
                if (pattern[p] == '%')
                {
                    for (int k = t; k <= text.Length; k++)
                    {
                        if (Like(text, k, pattern, p + 1))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                if (t >= text.Length || (pattern[p] != '_' && pattern[p] != text[t]))
                {
                    return false;
                }
                t++;
                p++;
            }
            return t == text.Length;
        }
    }
}
