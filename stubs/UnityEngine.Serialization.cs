// Stand-in of what the Unity engine's serializer does to components: default values of serialized fields
// (Serialization.FillDefaults) and the copy that Instantiate makes (Cloner), for running the project outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Serialization
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null) continue;
                    yield return f;
                }
        }

        internal static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t)
            && t.GetCustomAttribute<SerializableAttribute>() != null && !t.IsGenericTypeDefinition && !typeof(Delegate).IsAssignableFrom(t)
            && t.GetConstructor(Flags, null, Type.EmptyTypes, null) != null;

        /// <summary>Null serialized fields of list, array, string and [Serializable] class types get empty
        /// instances, as Unity's serializer gives them.</summary>
        public static void FillDefaults(object target, int depth = 0)
        {
            // Objects nested deeper than depth 7 are left null here; Unity's serializer goes down
            // to a depth of 10.
            if (target == null || depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetCustomAttribute<SerializeReference>() != null) continue;
                var ft = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    if (ft == typeof(string)) value = "";
                    else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                    else if (IsSerializableClass(ft)) value = Activator.CreateInstance(ft, true);
                    else continue;
                    f.SetValue(target, value);
                }
                if (IsSerializableClass(ft) && ft != typeof(string)) FillDefaults(value, depth + 1);
            }
        }
    }

    static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? pose)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so) return CloneScriptable(so);
            GameObject sourceGo = original is Component comp ? comp.gameObject : original as GameObject;
            // Any other Object comes back as itself here; Unity's Instantiate copies a Mesh or
            // Material as well.
            if (sourceGo == null) return original;

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var created = new List<GameObject>();
            var root = CreateHierarchy(sourceGo, map, created);
            root.name = sourceGo.name + "(Clone)";
            // Fields are copied once the whole hierarchy exists, so that references inside it can be remapped.
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src && !(src is Transform))
                    CopyFields(src, pair.Value, map, 0);

            var rt = root.transform;
            var st = sourceGo.transform;
            if (pose.HasValue)
            {
                rt.SetParent(parent, false);
                rt.position = pose.Value.Item1;
                rt.rotation = pose.Value.Item2;
            }
            else if (parent != null)
            {
                rt.SetParent(parent, false);
                if (worldPositionStays) { rt.position = st.position; rt.rotation = st.rotation; }
            }
            else { rt.position = st.position; rt.rotation = st.rotation; }

            foreach (var go in created)
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        Engine.ComponentAdded(c);
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CreateHierarchy(GameObject src, Dictionary<object, object> map, List<GameObject> created)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, isStatic = src.isStatic, hideFlags = src.hideFlags };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            created.Add(go);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObjectRef = go;
                go.components.Add(copy);
                map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
            }
            foreach (var child in src.transform.children.ToArray())
            {
                var cgo = CreateHierarchy(child.gameObject, map, created);
                cgo.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static ScriptableObject CloneScriptable(ScriptableObject so)
        {
            var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [so] = copy };
            CopyFields(so, copy, map, 0);
            copy.name = so.name + "(Clone)";
            Messages.Send(copy, "Awake");
            Messages.Send(copy, "OnEnable");
            return copy;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Serialization.SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth, f.GetCustomAttribute<SerializeReference>() != null));
            // Engine-side state of the stand-in's own components (mesh of a MeshFilter, say) is copied as well.
            if (src is ICloneState cs) cs.CopyStateTo(dst);
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth, bool byReference)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = value.GetType();
            // Past depth 7 the value is shared with the original rather than copied; Unity copies
            // down to a depth of 10.
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 7) return value;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1, false), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth + 1, false));
                return list;
            }
            if (t.GetCustomAttribute<SerializableAttribute>() != null && !typeof(Delegate).IsAssignableFrom(t)
                && (t.IsValueType || t.GetConstructor(Flags, null, Type.EmptyTypes, null) != null))
            {
                // One plain [Serializable] instance reached from two fields gives one shared copy
                // here; Unity, outside [SerializeReference], gives each field its own copy.
                if (map.TryGetValue(value, out var known)) return known;
                var copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
                if (!t.IsValueType) map[value] = copy;
                foreach (var f in t.IsValueType ? t.GetFields(Flags) : Serialization.SerializedFields(t))
                    f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1, false));
                return copy;
            }
            return value;
        }
    }

    /// <summary>A stand-in component whose engine-side state (not fields) Instantiate must copy.</summary>
    interface ICloneState { void CopyStateTo(object target); }

    public partial class Behaviour
    {
        internal void SetEnabledSilently(bool value) => enabled_ = value;
    }
}
