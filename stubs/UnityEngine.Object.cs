// Stand-in of the Unity engine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject) for building and running the project outside Unity. The frame loop is in UnityEngine.Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontSave = 52
    }

    public enum FindObjectsSortMode { None }

    public partial class Object
    {
        static int nextInstanceID = 1;
        readonly int instanceID = nextInstanceID++;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceID;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceID;

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, false, (position, rotation));

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }
        /// <summary>
        /// This does nothing in this stub. In Unity it keeps the object alive when a new scene is
        /// loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow() { destroyed = true; }

        static IEnumerable<Object> AllObjects(bool includeInactive)
        {
            foreach (var go in Engine.AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    yield return c;
            }
        }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
                return Engine.AllGameObjects().Where(g => includeInactive || g.activeInHierarchy).Cast<T>().ToArray();
            return AllObjects(includeInactive).OfType<T>().ToArray();
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialization.FillDefaults(so);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelf_ = true;
        int layer_;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = new Transform();
            t.gameObjectRef = this;
            this.components.Add(t);
            Engine.Register(this);
            foreach (var type in components)
                AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here. Unity only accepts layers 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer { get => layer_; set => layer_ = value; }
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => !destroyed && activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool wasActive = activeInHierarchy;
            activeSelf_ = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive)
                Engine.ActivationChanged(this, nowActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type.GetCustomAttribute<DisallowMultipleComponent>(true) != null && GetComponent(type) != null)
                return null;
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            if (c is Transform t)
            {
                // A RectTransform takes the place of the plain Transform, as in Unity.
                if (components[0].GetType() == type) return null;
                transform.MoveTo(t);
                components[0] = t;
            }
            else components.Add(c);
            Serialization.FillDefaults(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored. Unity, with RequireReceiver, logs an error when no
            // component has the method, while here a missing receiver passes silently.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour) Messages.Send(c, methodName, value);
        }

        public static GameObject Find(string name) => Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            return go;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // As in Unity, the whole hierarchy still stands while its OnDisable and OnDestroy messages run.
            var all = transform.SelfAndDescendants(true).Select(x => (go: x.gameObject, active: x.gameObject.activeInHierarchy)).ToArray();
            foreach (var (go, active) in all)
                foreach (var c in go.components.ToArray())
                    if (c is Behaviour b) b.RunDestroyMessages(active);
            transform.SetParent(null);
            foreach (var (go, _) in all)
            {
                foreach (var c in go.components.ToArray()) c.DestroyComponent(false);
                go.transform.destroyed = true;
                go.destroyed = true;
                Engine.Unregister(go);
            }
        }
    }

    public enum SendMessageOptions { RequireReceiver }
    public enum PrimitiveType { Sphere, Cube, Plane }

    public partial class Component : Object
    {
        internal GameObject gameObjectRef;
        internal bool awakened;

        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transform;
        public override string name { get => gameObjectRef?.name ?? ""; set { if (gameObjectRef != null) gameObjectRef.name = value; } }
        public bool CompareTag(string t) => gameObject.tag == t;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildrenImpl<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildrenImpl<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObject.SendMessage(methodName, value, options);

        internal virtual void DestroyComponent(bool wasActive)
        {
            if (destroyed || this is Transform) return;
            destroyed = true;
            gameObjectRef.components.Remove(this);
        }
        internal override void DestroyNow()
        {
            // Destroying a Transform here destroys its whole GameObject. Unity refuses to destroy
            // a Transform and logs an error that points to destroying the GameObject instead.
            if (this is Transform) { gameObject.DestroyNow(); return; }
            DestroyComponent(gameObject.activeInHierarchy);
        }
    }

    public partial class Behaviour : Component
    {
        internal bool enabled_ = true;
        public bool enabled
        {
            get => enabled_;
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (gameObject != null && gameObject.activeInHierarchy && awakened)
                    Messages.Run(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => !destroyed && enabled_ && gameObject.activeInHierarchy;

        bool destroyMessagesRun;
        internal void RunDestroyMessages(bool wasActive)
        {
            if (destroyed || destroyMessagesRun) return;
            destroyMessagesRun = true;
            if (wasActive && enabled_ && awakened) Messages.Run(this, "OnDisable");
            if (awakened) Messages.Run(this, "OnDestroy");
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
        }
        internal override void DestroyComponent(bool wasActive)
        {
            if (destroyed) return;
            RunDestroyMessages(wasActive);
            base.DestroyComponent(wasActive);
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Messages.Find(GetType(), methodName);
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Engine.StartCoroutine(this, routine);
        }
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
    }

    /// <summary>Finds and calls Unity's messages (private methods looked up by name through the base classes).</summary>
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var found)) return found;
            MethodInfo m = null;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            cache[(type, name)] = m;
            return m;
        }

        /// <summary>Calls the message if the object has it; returns its result (an IEnumerator Start, say).</summary>
        public static object Run(object target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>A message that starts a coroutine when it returns one (Start, OnTriggerEnter, ...).</summary>
        public static void Send(object target, string name, object arg = null)
        {
            var result = Run(target, name, arg);
            if (result is IEnumerator routine && target is MonoBehaviour mb)
                mb.StartCoroutine(routine);
        }
    }
}
