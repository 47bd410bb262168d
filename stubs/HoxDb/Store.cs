// Part of the HoxDb stand-in (stubs/HoxDb): the document store that the real back-end keeps,
// here in memory per account and container, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HoxDb
{
    /// <summary>
    /// Keeps JSON documents in memory, grouped by account secret and then by container name, behind
    /// one lock; the master key, CLI version and starting documents are read from a seed file.
    /// Find, Insert, Replace and Delete throw for an unknown secret, but an unknown container is
    /// created empty. Find filters with Matches, can sort by an orderby such as "name desc", then
    /// skips and takes, and returns deep copies. Insert stores a copy, giving it a new GUID when
    /// _id is empty and the current UTC time when hCreationDate is missing.
    /// </summary>
    public class Store
    {
        private readonly object gate = new object();
        private readonly Dictionary<string, Dictionary<string, List<JObject>>> accounts = new Dictionary<string, Dictionary<string, List<JObject>>>();
        public string Master { get; }
        public string CliVersion { get; }

        public Store(string seedFile)
        {
            var seed = JObject.Parse(File.ReadAllText(seedFile));
            Master = (string)seed["master"];
            CliVersion = (string)seed["cliversion"];
            foreach (var account in (JObject)seed["accounts"])
            {
                AddAccount(account.Key);
                foreach (var container in (JObject)account.Value)
                    foreach (JObject doc in container.Value)
                        Insert(account.Key, container.Key, doc);
            }
        }

        public bool Has(string secret)
        {
            lock (gate) return secret != null && accounts.ContainsKey(secret);
        }

        public void AddAccount(string secret)
        {
            lock (gate) if (!accounts.ContainsKey(secret)) accounts[secret] = new Dictionary<string, List<JObject>>();
        }

        private List<JObject> Container(string secret, string name)
        {
            if (!Has(secret)) throw new InvalidOperationException("Invalid secret key.");
            var account = accounts[secret];
            if (!account.TryGetValue(name ?? "", out var list)) account[name ?? ""] = list = new List<JObject>();
            return list;
        }

        public JObject[] Find(string secret, string container, JToken filter, int? limit = null, int? skip = null, string orderby = null)
        {
            lock (gate)
            {
                IEnumerable<JObject> found = Container(secret, container).Where(r => Matches(r, filter));
                if (!string.IsNullOrEmpty(orderby))
                {
                    var parts = orderby.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    found = parts.Length > 1 && parts[1].ToLower() == "desc"
                        ? found.OrderByDescending(r => r[parts[0]], JTokenComparer.Instance)
                        : found.OrderBy(r => r[parts[0]], JTokenComparer.Instance);
                }
                if (skip > 0) found = found.Skip(skip.Value);
                if (limit > 0) found = found.Take(limit.Value);
                return found.Select(r => (JObject)r.DeepClone()).ToArray();
            }
        }

        public string Insert(string secret, string container, JObject doc)
        {
            lock (gate)
            {
                var list = Container(secret, container);
                doc = (JObject)doc.DeepClone();
                if (string.IsNullOrEmpty(Text(doc["_id"]))) doc["_id"] = Guid.NewGuid().ToString("N");
                if (doc["hCreationDate"] == null) doc["hCreationDate"] = DateTime.UtcNow.ToString("o");
                list.Add(doc);
                return (string)doc["_id"];
            }
        }

        public bool Replace(string secret, string container, JObject doc)
        {
            lock (gate)
            {
                var list = Container(secret, container);
                var i = list.FindIndex(r => Text(r["_id"]) == Text(doc["_id"]));
                if (i < 0 || string.IsNullOrEmpty(Text(doc["_id"]))) return false;
                list[i] = (JObject)doc.DeepClone();
                return true;
            }
        }

        public int Delete(string secret, string container, JToken filter)
        {
            lock (gate) return Container(secret, container).RemoveAll(r => Matches(r, filter));
        }

        /// <summary>
        /// Every field of the filter must equal the record's field as text; {} matches all. A
        /// member named "field" is a search term that one of the record's values must contain,
        /// case-insensitively. A filter that arrives as a JSON string is parsed first.
        /// </summary>
        public static bool Matches(JObject record, JToken filter)
        {
            filter = AsDoc(filter);
            if (!(filter is JObject f)) return true;
            return f.Properties().All(p => p.Name == "field"
                ? record.Properties().Any(r => Text(r.Value)?.Contains(Text(p.Value) ?? "", StringComparison.OrdinalIgnoreCase) == true)
                : Text(record[p.Name]) == Text(p.Value));
        }

        public static JToken AsDoc(JToken doc)
        {
            if (doc != null && doc.Type == JTokenType.String)
            {
                try { return JToken.Parse((string)doc); } catch (JsonException) { }
            }
            return doc;
        }

        public static string Text(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null || t.Type == JTokenType.Undefined) return null;
            if (t is JValue v) return Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            return t.ToString(Formatting.None);
        }

        private class JTokenComparer : IComparer<JToken>
        {
            public static readonly JTokenComparer Instance = new JTokenComparer();
            public int Compare(JToken a, JToken b)
            {
                if (a is JValue x && b is JValue y && (x.Type == JTokenType.Integer || x.Type == JTokenType.Float) && (y.Type == JTokenType.Integer || y.Type == JTokenType.Float))
                    return ((double)x).CompareTo((double)y);
                return string.CompareOrdinal(Text(a), Text(b));
            }
        }
    }
}
