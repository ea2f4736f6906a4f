// Stand-in for Firebase Realtime Database: keeps the data in a local JSON file (<folder>/database.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();
        public DatabaseReference GetReference(string path) => new DatabaseReference(JsonStore.Split(path));
    }

    public class Query
    {
        internal readonly string[] Parts;
        readonly string endAt;
        readonly int limit; // int.MaxValue = no limit

        internal Query(string[] parts, string endAt, int limit) { Parts = parts; this.endAt = endAt; this.limit = limit; }
        internal string LastPart => Parts.Length == 0 ? null : Parts[Parts.Length - 1];
        public Query OrderByKey() => new Query(Parts, endAt, limit);
        public Query EndAt(string key) => new Query(Parts, key, limit);
        public Query LimitToLast(int n) => n > 0 ? new Query(Parts, endAt, n) : throw new ArgumentException("LimitToLast needs n > 0");

        // Nothing is kept: the handler is raised at once with the current result.
        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { if (value != null) value(this, Run()); }
            remove { }
        }

        ValueChangedEventArgs Run()
        {
            try
            {
                JToken node = JsonStore.Find(JsonStore.Load(), Parts);
                if (endAt != null || limit < int.MaxValue)
                {
                    var kids = JsonStore.Ordered(node).Where(k => endAt == null || string.CompareOrdinal(k.Name, endAt) <= 0).TakeLast(limit).ToList();
                    node = kids.Count == 0 ? null : new JObject(kids);
                }
                return new ValueChangedEventArgs { Snapshot = new DataSnapshot(LastPart, node) };
            }
            catch (Exception e) { return new ValueChangedEventArgs { Snapshot = new DataSnapshot(LastPart, null), DatabaseError = new DatabaseError { Message = e.Message } }; }
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(string[] parts) : base(parts, null, int.MaxValue) { }
        public string Key => LastPart;
        public DatabaseReference Child(string path) => new DatabaseReference(Parts.Concat(JsonStore.Split(path)).ToArray());
        public DatabaseReference Push() => Child(JsonStore.NewKey());

        public Task SetRawJsonValueAsync(string json)
        {
            try
            {
                JToken value = JsonStore.Parse(json);
                lock (JsonStore.Gate) JsonStore.Save(JsonStore.Set(JsonStore.Load(), Parts, value));
                return Task.CompletedTask;
            }
            catch (Exception e) { return Task.FromException(e); }
        }
    }

    public class DatabaseError { public string Message { get; internal set; } }

    public class ValueChangedEventArgs : EventArgs
    {
        public DataSnapshot Snapshot { get; internal set; }
        public DatabaseError DatabaseError { get; internal set; } // null when fine
    }

    public class DataSnapshot
    {
        readonly JToken token; // null when missing
        internal DataSnapshot(string key, JToken token) { Key = key; this.token = token; }
        public string Key { get; }
        // Plain .NET value (bool, string, long, double) for a leaf; the JToken for an object or array.
        public object Value => token is JValue v ? v.Value : token;
        public DataSnapshot Child(string path) => new DataSnapshot(JsonStore.Split(path).LastOrDefault() ?? Key, JsonStore.Find(token, JsonStore.Split(path)));
        public IEnumerable<DataSnapshot> Children => JsonStore.Ordered(token).Select(p => new DataSnapshot(p.Name, p.Value)).ToList();
        public long ChildrenCount => JsonStore.Ordered(token).Count;
    }

    // Reads and writes the JSON tree and makes push keys.
    internal static class JsonStore
    {
        internal static readonly object Gate = new object();
        const string Chars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        static long lastTime = -1;
        static readonly int[] lastRand = new int[12];

        internal static string[] Split(string path) => (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        static string FilePath() => Path.Combine(StandInFolder.Get(), "database.json");

        // Strict parse (extra text is an error) that keeps date-like strings as strings.
        internal static JToken Parse(string json) => JsonConvert.DeserializeObject<JToken>(json ?? throw new ArgumentNullException("json"),
            new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? JValue.CreateNull();

        internal static JObject Load()
        {
            string path = FilePath();
            JToken t = File.Exists(path) ? Parse(File.ReadAllText(path)) : null;
            if (t == null || t.Type == JTokenType.Null) return new JObject();
            return t as JObject ?? throw new InvalidDataException(path + " does not hold a JSON object.");
        }

        internal static void Save(JObject root)
        {
            File.WriteAllText(FilePath(), root.ToString(Formatting.Indented));
        }

        // The token at parts, or null when missing (a JSON null counts as missing).
        internal static JToken Find(JToken node, string[] parts) =>
            parts.Aggregate(node, (n, part) => Ordered(n).FirstOrDefault(p => p.Name == part)?.Value);

        // An object's non-null children in ordinal key order.
        internal static List<JProperty> Ordered(JToken node) => (node as JObject)?.Properties()
            .Where(p => p.Value.Type != JTokenType.Null).OrderBy(p => p.Name, StringComparer.Ordinal).ToList() ?? new List<JProperty>();

        // Stores value at parts, creating parent objects; returns the root.
        internal static JObject Set(JObject root, string[] parts, JToken value)
        {
            JObject node = root;
            foreach (string part in parts.Take(parts.Length - 1))
            {
                if (!(node[part] is JObject)) node[part] = new JObject();
                node = (JObject)node[part];
            }
            node[parts[parts.Length - 1]] = value;
            return root;
        }

        // 8 characters of time in milliseconds, then 12 random ones; a key made in the same (or an
        // earlier) millisecond reuses the last random part plus one, so later keys always sort after.
        internal static string NewKey()
        {
            lock (Gate)
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                int i = 11;
                if (now > lastTime) for (lastTime = now, i = 0; i < 12; i++) lastRand[i] = Random.Shared.Next(64);
                else
                {
                    while (i >= 0 && lastRand[i] == 63) lastRand[i--] = 0;
                    if (i >= 0) lastRand[i]++; else lastTime++;
                }
                char[] c = new char[20];
                long t = lastTime;
                for (i = 7; i >= 0; i--, t /= 64) c[i] = Chars[(int)(t % 64)];
                for (i = 0; i < 12; i++) c[8 + i] = Chars[lastRand[i]];
                return new string(c);
            }
        }
    }
}
