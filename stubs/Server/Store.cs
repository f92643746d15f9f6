// Stand-in for the business server: the company's data, one entity set per file in data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// An entity set: the rows of a data file, or a view over another set's rows (renamed fields,
    /// an optional filter), so that what the apps write through one set shows in the others.
    /// </summary>
    public class EntitySet
    {
        public string Name;
        public string[] Key;
        /// <summary>Field that ties a row to a user: only the signed-in user's rows are served.</summary>
        public string User;
        public int PageSize = 50;
        public List<JObject> Rows;
        public string View;
        /// <summary>View field → source field.</summary>
        public Dictionary<string, string> Map = new Dictionary<string, string>();
        public string Where;
        public JObject Options;
        public HashSet<string> Fields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    public class Store
    {
        readonly Dictionary<string, EntitySet> _sets = new Dictionary<string, EntitySet>(StringComparer.OrdinalIgnoreCase);
        readonly string _writeDir;
        public readonly object Lock = new object();
        public Dictionary<string, string> Passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <param name="shipped">The data files shipped with the server; never written.</param>
        /// <param name="writeDir">Where written sets are kept (a copy of the shipped files); null keeps writes in memory.</param>
        public Store(string shipped, string writeDir)
        {
            _writeDir = writeDir;
            if (writeDir != null)
            {
                Directory.CreateDirectory(writeDir);
                foreach (var file in Directory.GetFiles(shipped, "*.json"))
                {
                    var copy = Path.Combine(writeDir, Path.GetFileName(file));
                    if (!File.Exists(copy))
                        File.Copy(file, copy);
                }
            }
            var dir = writeDir ?? shipped;
            foreach (var file in Directory.GetFiles(dir, "*.json"))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                var json = Parse(File.ReadAllText(file));
                if (name == "users")
                {
                    foreach (JObject user in (JArray)json)
                        Passwords[(string)user["UserName"]] = (string)user["Password"];
                    continue;
                }
                var o = (JObject)json;
                var set = new EntitySet
                {
                    Name = name,
                    Key = o["key"] is JArray keys ? keys.Select(k => (string)k).ToArray() : new[] { (string)o["key"] ?? "ID" },
                    User = (string)o["user"],
                    View = (string)o["view"],
                    Where = (string)o["where"],
                    Rows = o["rows"] is JArray rows ? rows.Cast<JObject>().ToList() : null,
                    Options = o,
                };
                if (o["pageSize"] != null) set.PageSize = (int)o["pageSize"];
                if (o["map"] is JObject map)
                    foreach (var p in map.Properties()) set.Map[p.Name] = (string)p.Value;
                _sets[name] = set;
            }
            foreach (var set in _sets.Values)
                RefreshFields(set);
        }

        public static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.DateTime })
                return JToken.ReadFrom(reader);
        }

        public System.Collections.Generic.IEnumerable<string> Names() => _sets.Keys.OrderBy(k => k);

        public EntitySet Get(string name) => name != null && _sets.TryGetValue(name, out var set) ? set : null;

        public EntitySet Source(EntitySet set) => set.View == null ? set : Source(Get(set.View));

        void RefreshFields(EntitySet set)
        {
            set.Fields.Clear();
            foreach (var k in set.Key) set.Fields.Add(k);
            if (set.View != null)
            {
                var source = Get(set.View);
                RefreshFields(source);
                foreach (var f in source.Fields) set.Fields.Add(f);
                foreach (var m in set.Map.Keys) set.Fields.Add(m);
            }
            else
                foreach (var row in set.Rows)
                    foreach (var p in row.Properties()) set.Fields.Add(p.Name);
        }

        /// <summary>The rows the user sees, as copies (views rename their source's fields).</summary>
        public List<JObject> Rows(EntitySet set, string user)
        {
            IEnumerable<JObject> rows;
            if (set.View == null)
            {
                // Copied under the lock, as requests run side by side.
                lock (Lock)
                    rows = set.Rows.Select(r => (JObject)r.DeepClone()).ToList();
            }
            else
            {
                var source = Get(set.View);
                rows = Rows(source, user).Select(r =>
                {
                    foreach (var m in set.Map)
                        r[m.Key] = r.SelectToken(m.Value)?.DeepClone() ?? JValue.CreateNull();
                    return r;
                });
            }
            if (set.Where != null)
            {
                // @me stands for the signed-in user's resource ID.
                var me = Get("UserInfo")?.Rows.FirstOrDefault(r => string.Equals((string)r["UserName"], user, StringComparison.OrdinalIgnoreCase));
                var filter = Query.ParseFilter(set.Where.Replace("@me", (string)me?["ResID"] ?? "0"), set.Fields.Contains);
                rows = rows.Where(r => filter(r));
            }
            if (set.User != null)
                rows = rows.Where(r => string.Equals((string)r[set.User], user, StringComparison.OrdinalIgnoreCase));
            return rows.ToList();
        }

        public static string KeyOf(EntitySet set, JObject row) => string.Join(",", set.Key.Select(k => Norm(row[k])));

        /// <summary>A key as the apps send it: guid'..', '..', {..}, plain numbers, or Name=value pairs.</summary>
        public static string NormKey(EntitySet set, string text)
        {
            var parts = text.Split(',').Select(p => p.Contains('=') ? p.Substring(p.IndexOf('=') + 1) : p);
            return string.Join(",", parts.Select(p => Norm(new JValue(Unquote(p)))));
        }

        static string Unquote(string p)
        {
            p = p.Trim();
            foreach (var prefix in new[] { "guid'", "datetime'", "'" })
                if (p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && p.EndsWith("'"))
                    p = p.Substring(prefix.Length, p.Length - prefix.Length - 1);
            return p.Trim('{', '}').Replace("''", "'");
        }

        static string Norm(JToken t) => ((string)t ?? "").Trim('{', '}').ToLowerInvariant();

        public JObject Find(EntitySet set, string key, string user) =>
            Rows(set, user).FirstOrDefault(r => KeyOf(set, r) == NormKey(set, key));

        /// <summary>A key value that the writer set: not empty and not the empty GUID.</summary>
        public static bool IsKey(JToken v) => !string.IsNullOrEmpty((string)v) && (string)v != Guid.Empty.ToString();

        /// <summary>Adds a row, giving it a key when it has none: a new GUID, or the next number.
        /// A row whose key already stands updates that row (the apps save existing rows by POST too).</summary>
        public JObject Insert(EntitySet set, JObject row)
        {
            lock (Lock)
            {
                var source = Source(set);
                row = ToSource(set, row);
                var existing = source.Key.All(k => IsKey(row[k]))
                    ? source.Rows.FirstOrDefault(r => KeyOf(source, r) == KeyOf(source, row)) : null;
                if (existing != null)
                {
                    foreach (var p in row.Properties()) existing[p.Name] = p.Value;
                    Save(source);
                    return existing;
                }
                foreach (var k in source.Key)
                {
                    if (IsKey(row[k]))
                        continue;
                    var sample = source.Rows.Select(r => r[k]).FirstOrDefault(t => t != null && t.Type != JTokenType.Null);
                    if (sample != null && sample.Type == JTokenType.Integer)
                        row[k] = source.Rows.Max(r => (long?)r[k] ?? 0) + 1;
                    else if (sample != null && !Guid.TryParse((string)sample, out _))
                        row[k] = (source.Rows.Count + 1).ToString();
                    else
                        row[k] = Guid.NewGuid().ToString();
                }
                // A set's "number" field (a document or request number) takes the next free number.
                var number = (string)source.Options["number"];
                if (number != null && row[number]?.Type != JTokenType.Integer)
                    row[number] = source.Rows.Max(r => (long?)r[number] ?? 0) + 1;
                source.Rows.Add(row);
                Save(source);
                return row;
            }
        }

        /// <summary>MERGE: sets the given fields on the row with that key.</summary>
        public bool Merge(EntitySet set, string key, JObject changes, bool replace = false)
        {
            lock (Lock)
            {
                var source = Source(set);
                var row = source.Rows.FirstOrDefault(r => KeyOf(source, r) == NormKey(source, key));
                if (row == null) return false;
                if (replace)
                    foreach (var p in row.Properties().Where(p => !source.Key.Contains(p.Name)).ToList()) p.Remove();
                foreach (var p in ToSource(set, changes).Properties())
                    if (!source.Key.Contains(p.Name)) row[p.Name] = p.Value;
                Save(source);
                return true;
            }
        }

        public bool Delete(EntitySet set, string key)
        {
            lock (Lock)
            {
                var source = Source(set);
                var removed = source.Rows.RemoveAll(r => KeyOf(source, r) == NormKey(source, key)) > 0;
                if (removed) Save(source);
                return removed;
            }
        }

        /// <summary>Renames a view's fields back to its source's.</summary>
        JObject ToSource(EntitySet set, JObject row)
        {
            if (set.View == null) return row;
            var copy = new JObject();
            foreach (var p in row.Properties())
            {
                var target = set.Map.TryGetValue(p.Name, out var s) && !s.Contains('.') ? s : p.Name;
                copy[target] = p.Value;
            }
            return ToSource(Get(set.View), copy);
        }

        public void Save(EntitySet set)
        {
            RefreshFields(set);
            if (_writeDir == null) return;
            var o = new JObject(set.Options) { ["rows"] = new JArray(set.Rows) };
            File.WriteAllText(Path.Combine(_writeDir, set.Name + ".json"), o.ToString(Formatting.Indented));
        }
    }
}
