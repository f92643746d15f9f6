// Stand-in for the business server: OData v2 query options ($filter, $orderby, $select, $top, $skip, $skiptoken).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// Evaluates OData-style query options against in-memory JSON rows and returns one page of
    /// them. ParseFilter splits the $filter text into tokens, and a recursive-descent parser (Or,
    /// And, Not, Comparison, Primary) turns it into nested closures that are each run per row. A
    /// name that is not a field of the set yields the Parameter marker: comparisons and functions
    /// on it return the marker, not passes it through, and Truth counts it as true, so such terms
    /// never drop a row. Apply first rewrites the $filter text using the set's Options (period,
    /// widen, entities, search). It then filters, adds Distance for "near" sets, and sorts with
    /// Compare. Next it skips by $skiptoken (an offset or a row key) plus $skip, caps the page at
    /// the set's PageSize with Next as the following offset, and projects $select last.
    /// </summary>
    public static class Query
    {
        /// <summary>
        /// A field that no row of the set has stands for a parameter of the set
        /// (GetActiveRequestID, ...): a comparison on it holds.
        /// </summary>
        sealed class Parameter { public static readonly Parameter Value = new Parameter(); }

        public static Func<JObject, bool> ParseFilter(string text, Func<string, bool> isField)
        {
            var parser = new Parser(Tokenize(text), isField);
            var expr = parser.Or();
            if (parser.Pos < parser.Tokens.Count)
                throw new FormatException("Syntax error at '" + parser.Tokens[parser.Pos] + "' in $filter.");
            return row => Truth(expr(row));
        }

        static bool Truth(object v) => v is Parameter || v is bool b && b;

        // Tokens: strings stay quoted ('..'), typed literals keep their prefix (guid'..').
        static List<string> Tokenize(string s)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '(' || c == ')' || c == ',') { tokens.Add(c.ToString()); i++; continue; }
                int start = i;
                if (c != '\'')
                    while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '(' && s[i] != ')' && s[i] != ',' && s[i] != '\'') i++;
                if (i < s.Length && s[i] == '\'')
                {
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'' && i + 1 < s.Length && s[i + 1] == '\'') { i += 2; continue; }
                        if (s[i] == '\'') break;
                        i++;
                    }
                    i++;
                }
                tokens.Add(s.Substring(start, Math.Min(i, s.Length) - start));
            }
            return tokens;
        }

        class Parser
        {
            public readonly List<string> Tokens;
            public int Pos;
            readonly Func<string, bool> _isField;

            public Parser(List<string> tokens, Func<string, bool> isField) { Tokens = tokens; _isField = isField; }

            string Peek => Pos < Tokens.Count ? Tokens[Pos] : null;
            bool Accept(string t)
            {
                if (Peek != null && Peek.Equals(t, StringComparison.OrdinalIgnoreCase)) { Pos++; return true; }
                return false;
            }
            void Expect(string t)
            {
                if (!Accept(t)) throw new FormatException("Expected '" + t + "' in $filter.");
            }

            public Func<JObject, object> Or()
            {
                var left = And();
                while (Accept("or"))
                {
                    var l = left; var r = And();
                    left = row => Truth(l(row)) || Truth(r(row));
                }
                return left;
            }

            Func<JObject, object> And()
            {
                var left = Not();
                while (Accept("and"))
                {
                    var l = left; var r = Not();
                    left = row => Truth(l(row)) && Truth(r(row));
                }
                return left;
            }

            Func<JObject, object> Not()
            {
                if (Accept("not"))
                {
                    var e = Not();
                    return row => { var v = e(row); return v is Parameter ? v : !Truth(v); };
                }
                return Comparison();
            }

            static readonly string[] Operators = { "eq", "ne", "gt", "ge", "lt", "le" };

            Func<JObject, object> Comparison()
            {
                var left = Primary();
                var op = Operators.FirstOrDefault(o => o.Equals(Peek, StringComparison.OrdinalIgnoreCase));
                if (op == null) return left;
                Pos++;
                var right = Primary();
                return row =>
                {
                    var a = left(row); var b = right(row);
                    if (a is Parameter || b is Parameter) return Parameter.Value;
                    if (a == null || b == null)
                        return op == "eq" ? a == b : op == "ne" ? a != b : (object)false;
                    int c = Compare(a, b);
                    switch (op)
                    {
                        case "eq": return c == 0;
                        case "ne": return c != 0;
                        case "gt": return c > 0;
                        case "ge": return c >= 0;
                        case "lt": return c < 0;
                        default: return c <= 0;
                    }
                };
            }

            Func<JObject, object> Primary()
            {
                var t = Peek ?? throw new FormatException("Unexpected end of $filter.");
                Pos++;
                if (t == "(")
                {
                    var e = Or();
                    Expect(")");
                    return e;
                }
                if (Peek == "(")
                {
                    Pos++;
                    var args = new List<Func<JObject, object>>();
                    if (!Accept(")"))
                    {
                        do args.Add(Or()); while (Accept(","));
                        Expect(")");
                    }
                    var name = t.ToLowerInvariant();
                    return row => Call(name, args.Select(a => a(row)).ToArray());
                }
                var literal = Literal(t, out bool isLiteral);
                if (isLiteral) return row => literal;
                var path = t.Split('/');
                if (!_isField(path[0])) return row => Parameter.Value;
                return row => Value(row.SelectToken(string.Join(".", path)));
            }
        }

        static object Literal(string t, out bool isLiteral)
        {
            isLiteral = true;
            if (t.EndsWith("'") && t.Contains('\''))
            {
                int q = t.IndexOf('\'');
                var prefix = t.Substring(0, q).ToLowerInvariant();
                var body = t.Substring(q + 1, t.Length - q - 2).Replace("''", "'");
                switch (prefix)
                {
                    case "": return body;
                    case "guid": return body.Trim('{', '}').ToLowerInvariant();
                    case "datetime":
                    case "datetimeoffset":
                        return DateTime.Parse(body, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    case "time": return body;
                    case "x":
                    case "binary": return body;
                }
            }
            switch (t.ToLowerInvariant())
            {
                case "null": return null;
                case "true": return true;
                case "false": return false;
            }
            var number = t.TrimEnd('m', 'M', 'd', 'D', 'l', 'L', 'f', 'F');
            if (number.Length > 0 && (char.IsDigit(number[0]) || number[0] == '-')
                && double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
                return n;
            isLiteral = false;
            return null;
        }

        static object Call(string name, object[] a)
        {
            if (a.Any(x => x is Parameter)) return Parameter.Value;
            string S(int i) => a.Length > i ? a[i] as string ?? Convert.ToString(a[i], CultureInfo.InvariantCulture) : null;
            var cmp = StringComparison.OrdinalIgnoreCase;
            switch (name)
            {
                case "substringof": return S(1) != null && S(0) != null && S(1).IndexOf(S(0), cmp) >= 0;
                case "contains": return S(0) != null && S(1) != null && S(0).IndexOf(S(1), cmp) >= 0;
                case "startswith": return S(0) != null && S(1) != null && S(0).StartsWith(S(1), cmp);
                case "endswith": return S(0) != null && S(1) != null && S(0).EndsWith(S(1), cmp);
                case "indexof": return S(0) == null ? -1d : S(0).IndexOf(S(1) ?? "", cmp);
                case "tolower": return S(0)?.ToLowerInvariant();
                case "toupper": return S(0)?.ToUpperInvariant();
                case "trim": return S(0)?.Trim();
                case "length": return (double)(S(0)?.Length ?? 0);
                case "concat": return S(0) + S(1);
                case "year": return a[0] is DateTime y ? y.Year : (object)null;
                case "month": return a[0] is DateTime m ? m.Month : (object)null;
                case "day": return a[0] is DateTime d ? d.Day : (object)null;
            }
            throw new FormatException("Unknown function '" + name + "' in $filter.");
        }

        public static object Value(JToken t)
        {
            if (t == null) return null;
            switch (t.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                case JTokenType.Integer:
                case JTokenType.Float: return (double)t;
                case JTokenType.Boolean: return (bool)t;
                case JTokenType.Date: return (DateTime)t;
                default: return (string)t;
            }
        }

        /// <summary>Strings compare without case (the server's database collation); GUIDs without braces.</summary>
        public static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is DateTime || b is DateTime)
            {
                if (TryDate(a, out var x) && TryDate(b, out var y)) return x.CompareTo(y);
            }
            if (a is double || b is double || a is int || b is int)
            {
                if (TryNumber(a, out var x) && TryNumber(b, out var y)) return x.CompareTo(y);
            }
            if (a is bool || b is bool)
            {
                if (TryBool(a, out var x) && TryBool(b, out var y)) return x.CompareTo(y);
            }
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture).Trim('{', '}'),
                Convert.ToString(b, CultureInfo.InvariantCulture).Trim('{', '}'), StringComparison.OrdinalIgnoreCase);
        }

        static bool TryDate(object o, out DateTime d)
        {
            if (o is DateTime dt) { d = dt; return true; }
            return DateTime.TryParse(o as string, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d);
        }

        static bool TryNumber(object o, out double d)
        {
            if (o is double x) { d = x; return true; }
            if (o is int i) { d = i; return true; }
            if (o is bool b) { d = b ? 1 : 0; return true; }
            return double.TryParse(o as string, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        static bool TryBool(object o, out bool b)
        {
            if (o is bool x) { b = x; return true; }
            if (o is double d) { b = d != 0; return true; }
            return bool.TryParse(o as string, out b);
        }

        /// <summary>
        /// A set with "near" takes Lat, Lng and Radius (km) as parameters: the rows within the radius,
        /// with their Distance.
        /// </summary>
        static IEnumerable<JObject> Near(IEnumerable<JObject> rows, string filter, string latField, string lngField)
        {
            double? P(string name)
            {
                var m = System.Text.RegularExpressions.Regex.Match(filter, @"\b" + name + @"\s+eq\s+(-?[\d.]+)");
                return m.Success ? double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : (double?)null;
            }
            double? lat = P("Lat"), lng = P("Lng"), radius = P("Radius");
            if (lat == null || lng == null) return rows;
            return rows.Where(r => r[latField]?.Type == JTokenType.Float || r[latField]?.Type == JTokenType.Integer).Select(r =>
            {
                double rad(double d) => d * Math.PI / 180;
                double la = rad((double)r[latField]), lo = rad((double)r[lngField]);
                double h = Math.Pow(Math.Sin((la - rad(lat.Value)) / 2), 2)
                    + Math.Cos(la) * Math.Cos(rad(lat.Value)) * Math.Pow(Math.Sin((lo - rad(lng.Value)) / 2), 2);
                r["Distance"] = Math.Round(2 * 6371 * Math.Asin(Math.Sqrt(h)), 2);
                return r;
            }).Where(r => radius == null || (double)r["Distance"] <= radius).ToList();
        }

        /// <summary>
        /// A set with "period" [start, end] takes "start eq a and end eq b" as a period: the rows
        /// that overlap it (a week's hours and schedule).
        /// </summary>
        static string Period(string filter, string start, string end)
        {
            var from = System.Text.RegularExpressions.Regex.Match(filter, @"\b" + start + @"\s+eq\s+(datetime'[^']*')");
            var to = System.Text.RegularExpressions.Regex.Match(filter, @"\b" + end + @"\s+eq\s+(datetime'[^']*')");
            if (!from.Success || !to.Success) return filter;
            return filter.Replace(from.Value, end + " ge " + from.Groups[1].Value).Replace(to.Value, start + " le " + to.Groups[1].Value);
        }

        public class Page
        {
            public List<JObject> Rows;
            public int Total;
            /// <summary>Offset of the next page, or -1 when this is the last.</summary>
            public int Next = -1;
        }

        /// <summary>Applies $filter, $orderby, $skiptoken, $skip, $top (and server paging), then $select.</summary>
        public static Page Apply(EntitySet set, List<JObject> rows, Func<string, string> option)
        {
            IEnumerable<JObject> result = rows;
            var filter = option("$filter");
            if (set.Options?["period"] is JArray period && filter != null)
                filter = Period(filter, (string)period[0], (string)period[1]);
            // A set's "widen" flags are parameters that take more rows rather than fewer: the
            // survey list's "IsCompleted eq true" asks for the completed surveys too.
            foreach (var flag in set.Options?["widen"] ?? new JArray())
                filter = filter?.Replace((string)flag + " eq true", "true");
            // "ExcludingJobDetail eq X" (a job's history and related jobs) leaves that job detail out.
            filter = filter?.Replace("ExcludingJobDetail eq", "JobDetailID ne");
            // "Entity eq 'Opportunity' and Value eq '3'" asks for the rows linked to one entity;
            // a set's "entities" names the field that holds each link.
            if (set.Options?["entities"] is JObject entities && filter != null)
                filter = System.Text.RegularExpressions.Regex.Replace(filter, @"Entity eq '(\w+)' and Value eq ('[^']*')",
                    m => entities[m.Groups[1].Value] is JToken field ? (string)field + " eq " + m.Groups[2].Value : m.Value);
            // A set's "search" fields take part of the text, without case (the item browsers'
            // "Search eq 'trv'"): each names the field that it searches.
            if (set.Options?["search"] is JObject search && filter != null)
                filter = System.Text.RegularExpressions.Regex.Replace(filter, @"\b(\w+) eq ('(?:[^']|'')*')",
                    m => search[m.Groups[1].Value] is JToken field ? "substringof(" + m.Groups[2].Value + ", " + (string)field + ")" : m.Value);
            if (!string.IsNullOrWhiteSpace(filter))
            {
                var f = ParseFilter(filter, set.Fields.Contains);
                result = result.Where(f);
            }
            if (set.Options?["near"] is JObject near && filter != null)
                result = Near(result, filter, (string)near["lat"], (string)near["lng"]);
            var orderby = option("$orderby");
            if (!string.IsNullOrWhiteSpace(orderby))
            {
                IOrderedEnumerable<JObject> ordered = null;
                foreach (var part in orderby.Split(','))
                {
                    var words = part.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var path = words[0].Replace('/', '.');
                    bool desc = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                    Func<JObject, object> key = r => Value(r.SelectToken(path));
                    var comparer = Comparer<object>.Create(Compare);
                    ordered = ordered == null
                        ? (desc ? result.OrderByDescending(key, comparer) : result.OrderBy(key, comparer))
                        : (desc ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
                }
                result = ordered;
            }
            var list = result.ToList();
            var page = new Page { Total = list.Count };

            int skip = 0;
            var token = option("$skiptoken");
            if (!string.IsNullOrWhiteSpace(token))
            {
                if (!int.TryParse(token.Trim('\''), out skip))
                {
                    // A key the app took from the last row it has: continue after that row.
                    var key = Store.NormKey(set, token);
                    skip = list.FindIndex(r => Store.KeyOf(set, r) == key) + 1;
                }
            }
            if (int.TryParse(option("$skip"), out var s)) skip += s;
            IEnumerable<JObject> taken = list.Skip(skip);
            int top = int.TryParse(option("$top"), out var t) ? t : int.MaxValue;
            if (top > set.PageSize && list.Count - skip > set.PageSize)
            {
                page.Next = skip + set.PageSize;
                top = set.PageSize;
            }
            page.Rows = taken.Take(top).ToList();

            var select = option("$select");
            if (!string.IsNullOrWhiteSpace(select) && select.Trim() != "*")
            {
                var fields = select.Split(',').Select(f => f.Trim()).ToList();
                page.Rows = page.Rows.Select(r =>
                {
                    var o = new JObject();
                    foreach (var f in fields)
                        o[f] = r.SelectToken(f.Replace('/', '.'))?.DeepClone() ?? JValue.CreateNull();
                    return o;
                }).ToList();
            }
            return page;
        }
    }
}
