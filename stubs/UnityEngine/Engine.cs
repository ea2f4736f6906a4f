// Stand-in for Unity's player loop (UnityEngine): frames on simulated time, Start/Update messages, coroutines,
// invokes and deferred destroys. Frames run only when the host steps them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation { public MonoBehaviour owner; public string method; public float time; public int frame; }

        internal static readonly List<GameObject> allObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> updaters = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Coroutine> endOfFrame = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        static readonly Dictionary<(System.Type, string), MethodInfo> methods = new Dictionary<(System.Type, string), MethodInfo>();

        /// <summary>Runs one frame: pending Starts, Updates, due coroutines and invokes, end-of-frame coroutines, destroys.</summary>
        public static void Step()
        {
            // While a coroutine waits on a condition (a worker thread, say), frames keep real time.
            if (coroutines.Any(c => !c.done && c.waitingOn is WaitUntil))
            {
                int left = 16 - (int)clock.ElapsedMilliseconds;
                if (left > 0) System.Threading.Thread.Sleep(left);
            }
            clock.Restart();
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Input.BeginFrame();

            foreach (MonoBehaviour mb in pendingStarts.ToArray())
            {
                if (mb.m_Destroyed) { pendingStarts.Remove(mb); continue; }
                if (!mb.isActiveAndEnabled) continue;
                pendingStarts.Remove(mb);
                mb.m_StartPending = false;
                mb.m_Started = true;
                mb.SendMessageNamed("Start");
            }

            updaters.RemoveAll(u => u.m_Destroyed);
            // Only Start and Update are sent each frame; this stub never sends FixedUpdate or
            // LateUpdate, which Unity's player loop calls on every script declaring them.
            foreach (MonoBehaviour mb in updaters.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) mb.SendMessageNamed("Update");

            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.frame < Time.frameCount && c.IsDue()) c.Advance();
            coroutines.RemoveAll(c => c.done);

            foreach (Invocation inv in invokes.Where(i => i.time <= Time.time + 1e-4f && i.frame < Time.frameCount).ToArray())
            {
                if (!invokes.Remove(inv) || !inv.owner.gameObject.activeInHierarchy) continue;
                MethodInfo m = Finds(inv.owner.GetType(), inv.method);
                Guard(() => m.Invoke(inv.owner, null));
            }

            List<Coroutine> atEnd = endOfFrame;
            endOfFrame = new List<Coroutine>();
            foreach (Coroutine c in atEnd)
                if (!c.done) c.Advance();

            Input.EndFrame();
            foreach (Object obj in pendingDestroys.ToArray()) Object.DestroyImmediate(obj);
            pendingDestroys.Clear();
        }

        /// <summary>Steps frames until that much simulated time has passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.deltaTime));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Destroys every object and clears all queues, so a new scene can be built.</summary>
        public static void Reset()
        {
            foreach (GameObject go in allObjects.ToArray())
                if (go.transform.parent == null) Object.DestroyImmediate(go);
            allObjects.Clear();
            pendingStarts.Clear();
            updaters.Clear();
            coroutines.Clear();
            endOfFrame.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            Physics.colliders.Clear();
            Camera.all.Clear();
            PlayerPrefs.Unload();
            Time.time = 0f;
            Time.frameCount = 0;
        }

        /// <summary>The method of that name on the most derived class declaring one, any access, no parameters.</summary>
        internal static MethodInfo Finds(System.Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        /// <summary>Runs a script call; an exception is logged, as Unity does, and the frame goes on.</summary>
        internal static void Guard(System.Action action)
        {
            try { action(); }
            catch (System.Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogError(e);
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, name = name };
            c.Advance();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine c in coroutines.Concat(endOfFrame))
                if (c.owner == (object)owner && (name == null || c.name == name)) c.done = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        internal bool done;
        internal int frame;
        internal object waitingOn;
        float resumeTime;

        internal bool IsDue()
        {
            if (waitingOn is WaitForSeconds) return Time.time + 1e-4f >= resumeTime;
            if (waitingOn is WaitUntil until) return until.predicate();
            return true;
        }

        /// <summary>Runs the body up to its next yield.</summary>
        internal void Advance()
        {
            bool more = false;
            Engine.Guard(() => more = routine.MoveNext());
            if (!more || done || owner.m_Destroyed) { done = true; return; }
            waitingOn = routine.Current;
            frame = Time.frameCount;
            if (waitingOn is WaitForSeconds wait) resumeTime = Time.time + wait.seconds;
            if (waitingOn is WaitForEndOfFrame)
            {
                Engine.coroutines.Remove(this);
                Engine.endOfFrame.Add(this);
            }
            else if (!Engine.coroutines.Contains(this)) Engine.coroutines.Add(this);
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Not special-cased by IsDue, so a coroutine yielding it resumes in the next frame's coroutine
    /// pass, whereas Unity resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitUntil
    {
        internal System.Func<bool> predicate;
        public WaitUntil(System.Func<bool> predicate) { this.predicate = predicate; }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 1/60 s in this stub, unlike Unity, where deltaTime is the measured length of
        /// the previous frame; Time.time therefore advances by exactly this amount per Step.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9 }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>Host side: the key is down during the next frame.</summary>
        public static void PressKey(KeyCode key) { pressed.Add(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        internal static void BeginFrame()
        {
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame() { down.Clear(); }
    }

    public static class Debug
    {
        public static void Log(object message) { System.Console.Error.WriteLine("[log] " + message); }
        public static void LogWarning(object message) { System.Console.Error.WriteLine("[warning] " + message); }
        public static void LogError(object message) { System.Console.Error.WriteLine("[error] " + message); }
        /// <summary>
        /// Empty in this stub; Unity draws the ray as a line in the Scene view for the given
        /// duration.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>
        /// Step never looks at this value, so setting it has no effect here, unlike Unity, where it
        /// asks the player to cap its frame rate; frames run only when the host calls Step.
        /// </summary>
        public static int targetFrameRate = -1;
        /// <summary>
        /// Always LinuxPlayer in this stub, whatever the host; Unity reports the platform the
        /// player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static string persistentDataPath
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "unity-standin");
                System.IO.Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class SystemInfo
    {
        /// <summary>Stable for the machine: a hash of its machine id, or of its name where there is none.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string seed = System.IO.File.Exists("/etc/machine-id") ? System.IO.File.ReadAllText("/etc/machine-id").Trim() : System.Environment.MachineName;
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(seed));
                return System.Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Does nothing and returns void here, unlike Unity, where it starts unloading assets that
        /// are no longer referenced and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>Kept in PlayerPrefs.json in the persistent data path, written by Save().</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> values;
        static string loadedFrom;

        static Dictionary<string, int> Values
        {
            get
            {
                string file = System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (values == null || loadedFrom != file)
                {
                    loadedFrom = file;
                    values = System.IO.File.Exists(file)
                        ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(System.IO.File.ReadAllText(file))
                        : new Dictionary<string, int>();
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value) { Values[key] = value; }

        public static void Save()
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), Newtonsoft.Json.JsonConvert.SerializeObject(Values));
        }

        internal static void Unload() { values = null; }
    }

    /// <summary>Newtonsoft.Json with Unity's rules: public and [SerializeField] fields only, no properties.</summary>
    public static class JsonUtility
    {
        class FieldsOnly : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(System.Type objectType)
            {
                return Cloner.SerializedFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
            {
                Newtonsoft.Json.Serialization.JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj) { return Newtonsoft.Json.JsonConvert.SerializeObject(obj, settings); }
        public static T FromJson<T>(string json) { return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, settings); }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class SerializeField : System.Attribute { }
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class HideInInspector : System.Attribute { }
    public sealed class TooltipAttribute : System.Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class ContextMenu : System.Attribute { public ContextMenu(string itemName) { } }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : System.Attribute
    {
        internal System.Type m_Type;
        public RequireComponent(System.Type requiredComponent) { m_Type = requiredComponent; }
    }
}
