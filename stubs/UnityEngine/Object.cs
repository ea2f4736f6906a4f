// Stand-in for Unity's object model (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour.
// A plain engine without renderer: it keeps the objects and their components and runs their messages.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [System.NonSerialized] string m_Name = "";
        [System.NonSerialized] internal bool m_Destroyed;
        [System.NonSerialized] internal bool m_PendingDestroy;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.m_Destroyed;
            bool yNull = (object)y == null || y.m_Destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object o) { return !((object)o == null || o.m_Destroyed); }
        /// <summary>
        /// Compares references only, so a destroyed object does not Equals null in this stub,
        /// whereas Unity's Equals treats a destroyed object like null, as == does.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// Uses the short type name, giving "Cube (GameObject)"; Unity's ToString shows the full
        /// one, "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>Destroy takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null || obj.m_PendingDestroy) return;
            obj.m_PendingDestroy = true;
            Engine.pendingDestroys.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            // A Transform passed here destroys its whole game object in this stub; Unity refuses
            // to destroy a Transform and logs an error instead.
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Transform t) t.gameObject.DestroyNow();
            else if (obj is Component c) c.DestroyComponentNow();
            else obj.m_Destroyed = true;
        }

        /// <summary>
        /// Empty here: Unity keeps the target alive across scene loads, but Engine.Reset destroys
        /// every root object, this one included.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Instantiate(original, parent, true, position, rotation);
        }

        static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = Cloner.CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            if (placed)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            Cloner.CopyFields(map);
            if (clone.activeInHierarchy) clone.Activate();
            return (T)map[original];
        }
    }

    public sealed class GameObject : Object
    {
        [System.NonSerialized] internal readonly List<Component> components = new List<Component>();
        [System.NonSerialized] internal bool m_ActiveSelf = true;
        /// <summary>
        /// A plain field accepting any string; in Unity tag is a property, and assigning a tag not
        /// defined in the Tag Manager throws.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Unchecked here; Unity only accepts layers 0 to 31 and logs an error for any other value.
        /// </summary>
        public int layer;
        public bool isStatic;

        public GameObject(string name)
        {
            this.name = name;
            Engine.allObjects.Add(this);
            AddComponentInternal(typeof(Transform));
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentInternal)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            if (!value && was) Deactivate();
            m_ActiveSelf = value;
            if (value && activeInHierarchy) Activate();
        }

        /// <summary>Wakes this hierarchy depth-first in creation order: Awake, then OnEnable, per component.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray())
            {
                if (c.m_Destroyed) continue;
                if (c is MonoBehaviour mb) mb.Wake();
            }
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.m_ActiveSelf) child.gameObject.Activate();
        }

        void Deactivate()
        {
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.m_ActiveSelf) child.gameObject.Deactivate();
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) mb.GoingInactive();
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found && !c.m_Destroyed) return found;
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(result, includeInactive);
            return result.ToArray();
        }

        void Collect<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T found && !c.m_Destroyed) result.Add(found);
            foreach (Transform child in transform.children)
                child.gameObject.Collect(result, includeInactive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(System.Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (components.All(c => !req.m_Type.IsInstanceOfType(c))) AddComponent(req.m_Type);
            Component added = AddComponentInternal(type);
            if (added is MonoBehaviour mb && activeInHierarchy) mb.Wake();
            return added;
        }

        Component AddComponentInternal(System.Type type)
        {
            var c = (Component)System.Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            Cloner.FillNullFields(c);
            components.Add(c);
            c.OnAdded();
            return c;
        }

        internal void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.Skip(1).ToArray()) c.DestroyComponentNow();
            transform.SetParent(null, false);
            m_Destroyed = transform.m_Destroyed = true;
            Engine.allObjects.Remove(this);
        }
    }

    public class Component : Object
    {
        [System.NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        internal virtual void OnAdded() { }

        internal virtual void DestroyComponentNow()
        {
            if (m_Destroyed) return;
            if (this is MonoBehaviour mb) mb.Unwake();
            m_Destroyed = true;
            m_GameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.m_Awoken && gameObject.activeInHierarchy)
                {
                    if (value) mb.EnableNow(); else mb.SendMessageNamed("OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [System.NonSerialized] internal bool m_Awoken, m_Started, m_StartPending;

        internal void Wake()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                SendMessageNamed("Awake");
            }
            if (enabled && !m_Destroyed && gameObject.activeInHierarchy) EnableNow();
        }

        internal void EnableNow()
        {
            SendMessageNamed("OnEnable");
            if (!m_Started && !m_StartPending)
            {
                m_StartPending = true;
                Engine.pendingStarts.Add(this);
            }
            if (Engine.Finds(GetType(), "Update") != null && !Engine.updaters.Contains(this)) Engine.updaters.Add(this);
        }

        internal void GoingInactive()
        {
            if (m_Awoken && enabled) SendMessageNamed("OnDisable");
            Engine.StopCoroutines(this, null);
        }

        internal void Unwake()
        {
            if (gameObject.activeInHierarchy) GoingInactive();
            if (m_Awoken) SendMessageNamed("OnDestroy");
            Engine.StopCoroutines(this, null);
            Engine.invokes.RemoveAll(i => i.owner == this);
        }

        internal void SendMessageNamed(string message)
        {
            System.Reflection.MethodInfo m = Engine.Finds(GetType(), message);
            if (m != null) Engine.Guard(() => m.Invoke(this, null));
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            System.Reflection.MethodInfo m = Engine.Finds(GetType(), methodName);
            // A name with no parameterless method on the type leaves m null, so Invoke throws
            // NullReferenceException to the caller; Unity logs an error rather than throwing.
            return Engine.Start(this, (IEnumerator)m.Invoke(this, null), methodName);
        }

        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, time = Time.time + time, frame = Time.frameCount });
        }

        public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == this); }
        public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
    }
}
