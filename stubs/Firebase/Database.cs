// Replacement for the realtime database SDK (Firebase, Firebase.Database, Firebase.Unity.Editor): a JSON
// tree in memory, seeded at first use from the JSON file that the database URL names as a file: URL
// (FIREBASE_DATABASE_URL; see README). Tasks complete off the main thread, as the SDK's continuations do.
// Any other URL names a server that can't be reached here: reads fail, as the SDK's do offline.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Firebase
{
    /// <summary>
    /// Every write runs under one lock between deep-cloned copies of the tree taken before and
    /// after it. A chained task then reads each listener's path in both copies, so a value listener
    /// fires only on a real change and a child listener hears only the keys that appeared or
    /// vanished. References are key arrays into the one shared tree, and snapshots hold clones, so
    /// later writes never reach them.
    /// </summary>
    public enum DependencyStatus { Available, UnavailableOther }

    public class AppOptions
    {
        public Uri DatabaseUrl { get; internal set; }
    }

    public class FirebaseApp
    {
        static FirebaseApp defaultInstance;
        internal Uri databaseUrl;

        public static FirebaseApp DefaultInstance { get { return defaultInstance ?? (defaultInstance = new FirebaseApp()); } }

        /// <summary>The URL comes from the FIREBASE_DATABASE_URL setting, as google-services.json would give it.</summary>
        public AppOptions Options
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("FIREBASE_DATABASE_URL");
                return new AppOptions { DatabaseUrl = string.IsNullOrEmpty(url) ? null : new Uri(url) };
            }
        }

        /// <summary>
        /// This always reports Available here, unlike the SDK, which checks Google Play services on
        /// Android and can report another status.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() { return Task.Run(() => DependencyStatus.Available); }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) { app.databaseUrl = new Uri(url); }
        public static void SetEditorDatabaseUrl(this FirebaseApp app, Uri url) { app.databaseUrl = url; }
    }
}

namespace Firebase.Database
{
    public class DatabaseError
    {
        public string Message { get; internal set; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        internal ValueChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
        public DataSnapshot Snapshot { get; }
        /// <summary>
        /// This is always null here; the SDK sets it when a listener is cancelled, for example when
        /// the database rules deny the read.
        /// </summary>
        public DatabaseError DatabaseError { get { return null; } }
    }

    public class ChildChangedEventArgs : EventArgs
    {
        internal ChildChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
        public DataSnapshot Snapshot { get; }
        /// <summary>
        /// This is always null here, unlike the SDK, which fills it in when the listener is
        /// cancelled.
        /// </summary>
        public DatabaseError DatabaseError { get { return null; } }
    }

    public class FirebaseDatabase
    {
        static FirebaseDatabase defaultInstance;
        internal readonly object gate = new object();
        internal JObject root = new JObject();
        internal readonly bool offline;
        readonly List<(string path, string kind, Delegate handler)> listeners = new List<(string, string, Delegate)>();
        Task events = Task.CompletedTask;

        public static FirebaseDatabase DefaultInstance
        {
            get
            {
                lock (typeof(FirebaseDatabase))
                    return defaultInstance ?? (defaultInstance = new FirebaseDatabase(FirebaseApp.DefaultInstance.databaseUrl ?? FirebaseApp.DefaultInstance.Options.DatabaseUrl));
            }
        }

        FirebaseDatabase(Uri url)
        {
            if (url != null && url.IsFile) root = JObject.Parse(File.ReadAllText(url.LocalPath));
            else offline = true;
        }

        /// <summary>Stand-in's own: forget the tree, so the next use seeds it again.</summary>
        public static void Reset() { lock (typeof(FirebaseDatabase)) defaultInstance = null; }

        public DatabaseReference RootReference { get { return new DatabaseReference(this, new string[0]); } }
        public DatabaseReference GetReference(string path) { return RootReference.Child(path); }

        internal JToken Get(string[] path) { return At(root, path); }

        /// <summary>The node at the path under the given one, or null.</summary>
        internal static JToken At(JToken node, IEnumerable<string> path)
        {
            foreach (var key in path) node = (node as JObject)?[key];
            return node;
        }

        internal void Listen(string[] path, string kind, Delegate handler, bool add)
        {
            var key = string.Join("/", path);
            if (!add)
            {
                lock (gate) { var i = listeners.FindIndex(l => l.path == key && l.kind == kind && l.handler.Equals(handler)); if (i >= 0) listeners.RemoveAt(i); }
                return;
            }
            JToken now;
            lock (gate) { listeners.Add((key, kind, handler)); now = Get(path)?.DeepClone(); }
            Fire(key, kind, handler, null, now, true);
        }

        /// <summary>Applies a change at the call, in call order, as the SDK's local copy does; each listener then
        /// hears what that change did, one write after another, off the caller's thread. The returned task ends
        /// when they have.</summary>
        internal Task Write(Action change)
        {
            lock (gate)
            {
                var before = (JObject)root.DeepClone();
                try { change(); } catch (Exception e) { return Task.FromException(e); }
                var after = (JObject)root.DeepClone();
                var current = listeners.ToList();
                // Listeners are called on a thread-pool thread here, while the Unity SDK raises
                // these events on the main thread.
                return events = events.ContinueWith(_ =>
                {
                    foreach (var l in current)
                    {
                        var path = l.path.Length == 0 ? new string[0] : l.path.Split('/');
                        Fire(l.path, l.kind, l.handler, At(before, path), At(after, path), false);
                    }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>A handler's exception is logged, as the SDK's dispatcher does.</summary>
        void Fire(string path, string kind, Delegate handler, JToken old, JToken now, bool attach)
        {
            var reference = new DatabaseReference(this, path.Length == 0 ? new string[0] : path.Split('/'));
            try
            {
                if (kind == "value")
                {
                    if (attach || !JToken.DeepEquals(old, now))
                        ((EventHandler<ValueChangedEventArgs>)handler)(reference, new ValueChangedEventArgs(new DataSnapshot(reference.Key, now)));
                    return;
                }
                FireChildren(reference, kind, handler, old, now);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }

        static void FireChildren(DatabaseReference reference, string kind, Delegate handler, JToken old, JToken now)
        {
            var oldKeys = (old as JObject)?.Properties().Select(p => p.Name).ToList() ?? new List<string>();
            var newKeys = (now as JObject)?.Properties().Select(p => p.Name).ToList() ?? new List<string>();
            var changed = kind == "added" ? DataSnapshot.Order(newKeys.Except(oldKeys)).Select(k => new DataSnapshot(k, now[k]))
                                          : DataSnapshot.Order(oldKeys.Except(newKeys)).Select(k => new DataSnapshot(k, old[k]));
            foreach (var snapshot in changed.ToList())
                ((EventHandler<ChildChangedEventArgs>)handler)(reference, new ChildChangedEventArgs(snapshot));
        }
    }

    public class DatabaseReference
    {
        static long lastPushTime;
        static int pushCounter;
        readonly FirebaseDatabase database;
        readonly string[] path;

        internal DatabaseReference(FirebaseDatabase database, string[] path) { this.database = database; this.path = path; }

        public string Key { get { return path.Length == 0 ? null : path[path.Length - 1]; } }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(database, path.Concat(pathString.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)).ToArray());
        }

        /// <summary>A new child whose key sorts after every key pushed before it.</summary>
        public DatabaseReference Push()
        {
            lock (typeof(DatabaseReference))
            {
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                pushCounter = now == lastPushTime ? pushCounter + 1 : 0;
                lastPushTime = now;
                // Keys here are a dash, a 13-digit millisecond time and a 6-digit counter, all
                // digits. The SDK's keys are 20 characters from its own alphabet and end in random
                // characters, though both kinds sort in push order.
                return Child("-" + now.ToString("D13") + pushCounter.ToString("D6"));
            }
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged { add { database.Listen(path, "value", value, true); } remove { database.Listen(path, "value", value, false); } }
        public event EventHandler<ChildChangedEventArgs> ChildAdded { add { database.Listen(path, "added", value, true); } remove { database.Listen(path, "added", value, false); } }
        public event EventHandler<ChildChangedEventArgs> ChildRemoved { add { database.Listen(path, "removed", value, true); } remove { database.Listen(path, "removed", value, false); } }

        public Task<DataSnapshot> GetValueAsync()
        {
            return Task.Run(() =>
            {
                if (database.offline) throw new Exception("the database server can't be reached");
                lock (database.gate) return new DataSnapshot(Key, database.Get(path)?.DeepClone());
            });
        }

        public Task SetValueAsync(object value) { return database.Write(() => Set(path, Tree(value))); }
        public Task SetRawJsonValueAsync(string jsonValue) { return database.Write(() => Set(path, Tree(JToken.Parse(jsonValue)))); }

        /// <summary>As the database stores it: arrays become children keyed by index, nulls go.</summary>
        static JToken Tree(object value)
        {
            var token = value == null ? null : value as JToken ?? JToken.FromObject(value);
            if (token is JArray array)
            {
                var o = new JObject();
                for (int i = 0; i < array.Count; i++) if (array[i].Type != JTokenType.Null) o[i.ToString()] = Tree(array[i]);
                return o;
            }
            if (token is JObject obj)
                foreach (var p in obj.Properties().ToList()) p.Value = Tree(p.Value) ?? JValue.CreateNull();
            return token;
        }
        public Task RemoveValueAsync() { return database.Write(() => Set(path, null)); }

        /// <summary>Each key is a path under this reference; all of them are written in one change.</summary>
        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            return database.Write(() =>
            {
                foreach (var pair in update)
                    Set(Child(pair.Key).path, Tree(pair.Value));
            });
        }

        void Set(string[] target, JToken value)
        {
            if (target.Length == 0) { database.root = value as JObject ?? new JObject(); return; }
            JObject node = database.root;
            foreach (var key in target.Take(target.Length - 1))
            {
                if (!(node[key] is JObject next))
                {
                    if (value == null) return;
                    node[key] = next = new JObject();
                }
                node = next;
            }
            if (value == null || value.Type == JTokenType.Null) node.Remove(target.Last());
            else node[target.Last()] = value;
            Prune(database.root);
        }

        static void Prune(JObject node)
        {
            foreach (var child in node.Properties().ToList())
                if (child.Value.Type == JTokenType.Null) child.Remove();
                else if (child.Value is JObject o) { Prune(o); if (!o.HasValues) child.Remove(); }
        }

        public override string ToString() { return "/" + string.Join("/", path); }
    }

    public class DataSnapshot
    {
        readonly JToken node;

        internal DataSnapshot(string key, JToken node) { Key = key; this.node = node; }

        public string Key { get; }
        public bool Exists { get { return node != null; } }
        public object Value { get { return Plain(node); } }
        public long ChildrenCount { get { return Children.Count(); } }
        public DataSnapshot Child(string path)
        {
            return new DataSnapshot(path.Split('/').Last(), FirebaseDatabase.At(node, path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)));
        }

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                var o = node as JObject;
                return o == null ? Enumerable.Empty<DataSnapshot>() : Order(o.Properties().Select(p => p.Name)).Select(k => new DataSnapshot(k, o[k])).ToList();
            }
        }

        /// <summary>Integer keys first in numeric order, then the other keys in string order.</summary>
        internal static IEnumerable<string> Order(IEnumerable<string> keys)
        {
            // Keys are parsed as 64-bit integers here; the database treats only keys that parse as
            // 32-bit integers as numbers.
            return keys.OrderBy(k => long.TryParse(k, out _) ? 0 : 1).ThenBy(k => long.TryParse(k, out var n) ? n : 0).ThenBy(k => k, StringComparer.Ordinal);
        }

        static object Plain(JToken token)
        {
            switch (token)
            {
                case null: return null;
                case JObject o: return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JArray a: return a.Select(Plain).ToList();
                case JValue v when v.Type == JTokenType.Integer: return Convert.ToInt64(v.Value);
                case JValue v when v.Type == JTokenType.Float: return Convert.ToDouble(v.Value);
                case JValue v: return v.Value;
                default: return null;
            }
        }
    }
}
