// Stand-in for Unity's serializer rules (UnityEngine): which fields are serialized, how Instantiate copies
// them into a clone, and what a new component's null serialized fields become.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<System.Type, FieldInfo[]> cache = new Dictionary<System.Type, FieldInfo[]>();

        /// <summary>Public and [SerializeField] instance fields of serializable types, base class first.</summary>
        internal static FieldInfo[] SerializedFields(System.Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out FieldInfo[] found)) return found;
                var fields = new List<FieldInfo>();
                for (System.Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && IsSerializable(f.FieldType)));
                return cache[type] = fields.ToArray();
            }
        }

        static bool IsSerializable(System.Type t)
        {
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            return t.IsSerializable && !typeof(System.Delegate).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract;
        }

        /// <summary>Null serialized fields get what Unity's serializer gives: "", an empty list or array, a new instance.</summary>
        internal static void FillNullFields(object target, int depth = 0)
        {
            // Filling stops after eight levels of nesting in this stub, while Unity's serializer
            // goes down ten levels.
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                object value = f.GetValue(target);
                if (value != null)
                {
                    if (!(value is string) && !(value is IList)) FillNullFields(value, depth + 1);
                    continue;
                }
                if (f.FieldType == typeof(string)) value = "";
                else if (f.FieldType.IsArray) value = System.Array.CreateInstance(f.FieldType.GetElementType(), 0);
                else value = System.Activator.CreateInstance(f.FieldType, true);
                if (!f.FieldType.IsArray && !(value is IList) && !(value is string)) FillNullFields(value, depth + 1);
                f.SetValue(target, value);
            }
        }

        /// <summary>Builds the clone's objects and components, with local transforms; fields are copied later.</summary>
        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag, layer = source.layer, isStatic = source.isStatic };
            clone.m_ActiveSelf = source.activeSelf;
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)System.Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = clone;
                clone.components.Add(copy);
                copy.OnAdded();
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CloneHierarchy(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        /// <summary>References to objects inside the cloned hierarchy point at their clones; the rest are shared.</summary>
        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (!(pair.Key is Component) || pair.Key is Transform) continue;
                foreach (FieldInfo f in SerializedFields(pair.Key.GetType()))
                    f.SetValue(pair.Value, Copy(f.GetValue(pair.Key), map));
            }
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object obj) return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            if (value is System.Array array)
            {
                System.Array result = System.Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(Copy(array.GetValue(i), map), i);
                return result;
            }
            if (value is IList list)
            {
                var result = (IList)System.Activator.CreateInstance(value.GetType());
                foreach (object item in list) result.Add(Copy(item, map));
                return result;
            }
            // The copy takes the value's runtime type, so a subclass instance stays a subclass;
            // Unity's serializer stores a plain serializable field as its declared type and would
            // drop the subclass.
            object copy = System.Activator.CreateInstance(value.GetType(), true);
            foreach (FieldInfo f in SerializedFields(value.GetType()))
                f.SetValue(copy, Copy(f.GetValue(value), map));
            return copy;
        }
    }
}
