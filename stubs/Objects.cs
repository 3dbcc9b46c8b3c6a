// Stand-in for the Unity engine, not the engine: objects, components, transforms and the frame loop
// that the game's scripts run in, written from what the scripts call. No renderer, physics or sound.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;

        /// <summary>
        /// In this stub a component keeps its own name, null unless set, whereas Unity's
        /// Component.name reads and writes the name of its GameObject.
        /// </summary>
        public string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => this == other as Object;
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var clone = source.Clone(map);
            clone.name = source.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from.GetType(), from, pair.Value, map);
            if (clone.activeInHierarchy) clone.Propagate(true);
            return (T)map[original];
        }

        /// <summary>Only serialized fields are copied; references into the cloned hierarchy go to the clones.</summary>
        private static void CopyFields(Type type, object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = type; t != typeof(Component) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var clone) ? clone : o;
            if (value is Array array)
            {
                array = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++) array.SetValue(Remap(array.GetValue(i), map), i);
                return array;
            }
            var type = value?.GetType();
            // A serializable struct is a value: its boxed copy gets its own fields remapped.
            if (type != null && type.IsValueType && !type.IsPrimitive && type.IsDefined(typeof(SerializableAttribute), false))
                CopyFields(type, value, value, map);
            // Any other reference, such as a list or an instance of a serializable class, is
            // handed over as is, so the clone and the template share it; Unity's serializer gives
            // the clone its own copy.
            return value;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj) EngineHost.Pending.Add((obj, Time.time + t));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in GameObject.All)
                if (go.activeInHierarchy)
                    foreach (var c in go._components)
                        if (c is T t) found.Add(t);
            return found.ToArray();
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) go.Propagate(false);
                go.Kill();
            }
            else if (obj is Component c)
            {
                if (c.gameObject.activeInHierarchy) c.Sleep();
                if (c._awake) c.Call(Messages.OnDestroy);
                c.gameObject._components.Remove(c);
                c._destroyed = true;
            }
            else obj._destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();

        public Transform transform { get; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, whereas Unity throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            All.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.requiredType) == null) AddComponent(r.requiredType);
            var c = Attach((Component)Activator.CreateInstance(type));
            if (activeInHierarchy) c.Wake();
            return c;
        }

        private Component Attach(Component c)
        {
            c.gameObject = this;
            c._messages = Messages.For(c.GetType());
            _components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => _components.Find(type.IsInstanceOfType);

        /// <summary>Itself first, then its children depth first; inactive objects are skipped.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform._children)
            {
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            Changed(was);
        }

        public void SendMessage(string methodName, object value)
        {
            // In this stub a message that no component handles is silently ignored, whereas
            // Unity's default RequireReceiver option logs an error.
            foreach (var c in _components.ToArray())
                Messages.Find(c.GetType(), methodName)?.Invoke(c, value);
        }

        internal void Changed(bool wasActive)
        {
            if (wasActive != activeInHierarchy) Propagate(!wasActive);
        }

        internal void Propagate(bool active)
        {
            foreach (var c in _components.ToArray())
                if (active) c.Wake(); else c.Sleep();
            foreach (var child in transform._children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Propagate(active);
        }

        internal GameObject Clone(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            map[this] = clone;
            map[transform] = clone.transform;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            foreach (var c in _components)
                if (!(c is Transform)) map[c] = clone.Attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (var child in transform._children)
                child.gameObject.Clone(map).transform.SetParent(clone.transform, false);
            return clone;
        }

        internal void Kill()
        {
            foreach (var child in transform._children.ToArray()) child.gameObject.Kill();
            foreach (var c in _components)
            {
                if (c._awake) c.Call(Messages.OnDestroy);
                c._destroyed = true;
            }
            transform.parent?._children.Remove(transform);
            All.Remove(this);
            _destroyed = true;
        }
    }

    public class Component : Object
    {
        internal Action<object, object>[] _messages;
        internal bool _awake, _started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);

        internal void Call(int message) => _messages[message]?.Invoke(this, null);

        internal void Wake()
        {
            if (!_awake)
            {
                _awake = true;
                Call(Messages.Awake);
                if (_messages[Messages.Start] != null || _messages[Messages.Update] != null || _messages[Messages.LateUpdate] != null)
                    EngineHost.Live.Add(this);
            }
            if (this is Behaviour b && b.enabled && gameObject.activeInHierarchy) Call(Messages.OnEnable);
        }

        internal void Sleep()
        {
            if (_awake && this is Behaviour b && b.enabled) Call(Messages.OnDisable);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_awake && gameObject.activeInHierarchy) Call(value ? Messages.OnEnable : Messages.OnDisable);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent == null ? value : Divide(value - parent.position, parent.lossyScale);
        }

        // Rotation is kept as a value only: nothing here turns.
        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                localScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
            }
            gameObject.Changed(wasActive);
        }

        /// <summary>
        /// Only direct children match, by their whole name, in this stub; Unity's Transform.Find
        /// also takes a slash-separated path down the hierarchy.
        /// </summary>
        public Transform Find(string childName) => _children.Find(c => c.gameObject.name == childName);

        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    /// <summary>Messages are private methods found by name once per type, then called through compiled delegates.</summary>
    internal static class Messages
    {
        internal const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6;
        private static readonly string[] Names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        private static readonly Dictionary<(Type, string), Action<object, object>> Cache = new Dictionary<(Type, string), Action<object, object>>();
        private static readonly Dictionary<Type, Action<object, object>[]> ByType = new Dictionary<Type, Action<object, object>[]>();

        internal static Action<object, object>[] For(Type type)
        {
            if (ByType.TryGetValue(type, out var all)) return all;
            all = new Action<object, object>[Names.Length];
            for (int i = 0; i < Names.Length; i++) all[i] = Find(type, Names[i]);
            return ByType[type] = all;
        }

        internal static Action<object, object> Find(Type type, string name)
        {
            if (Cache.TryGetValue((type, name), out var call)) return call;
            for (var t = type; t != typeof(Component) && call == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ps = m.GetParameters();
                    if (m.Name != name || ps.Length > 1) continue;
                    ParameterExpression self = Expression.Parameter(typeof(object)), arg = Expression.Parameter(typeof(object));
                    var target = Expression.Convert(self, t);
                    // A Start that returns IEnumerator is only called here and its result is
                    // dropped, whereas Unity would run it as a coroutine.
                    var body = ps.Length == 0 ? Expression.Call(target, m) : Expression.Call(target, m, Expression.Convert(arg, ps[0].ParameterType));
                    call = Expression.Lambda<Action<object, object>>(body, self, arg).Compile();
                    break;
                }
            return Cache[(type, name)] = call;
        }
    }

    /// <summary>The host's part: it runs one frame of the given length.</summary>
    public static class EngineHost
    {
        internal static readonly List<Component> Live = new List<Component>();
        internal static readonly List<(Object obj, float at)> Pending = new List<(Object, float)>();

        public static void RunFrame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            // Components woken during this frame start on the next one.
            int count = Live.Count;
            for (int i = 0; i < count; i++)
                if (!Live[i]._started && Runs(Live[i]))
                {
                    Live[i]._started = true;
                    Live[i].Call(Messages.Start);
                }
            for (int i = 0; i < count; i++)
                if (Live[i]._started && Runs(Live[i])) Live[i].Call(Messages.Update);
            for (int i = 0; i < count; i++)
                if (Live[i]._started && Runs(Live[i])) Live[i].Call(Messages.LateUpdate);
            for (int i = 0; i < Pending.Count; i++)
                if (Pending[i].at <= Time.time)
                {
                    var obj = Pending[i].obj;
                    Pending.RemoveAt(i--);
                    Object.DestroyNow(obj);
                }
            Live.RemoveAll(c => c._destroyed);
        }

        private static bool Runs(Component c) => !c._destroyed && ((Behaviour)c).isActiveAndEnabled;
    }
}
