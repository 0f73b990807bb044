// Stand-in for the Unity engine: objects, game objects, components, transforms and the messages
// that the engine sends to scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;
        internal virtual bool Dead => destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.Dead;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Transform parent = null) =>
            original.Copy(parent, null, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null) =>
            original.Copy(parent, position, rotation);

        public static void Destroy(Object obj, float t = 0f) => Engine.destroys.Add((obj, Time.time + t));
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && !prefab && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            Engine.Attach();
            this.name = name;
            Engine.objects.Add(this);
            Add(new Transform());
        }

        /// <summary>Stand-in only: an object the host keeps out of the scene, to be instantiated.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name) { prefab = true };

        public static GameObject Find(string path) =>
            Engine.objects.FirstOrDefault(o => o.activeInHierarchy && o.HasPath(path));

        bool HasPath(string path)
        {
            Transform t = transform;
            foreach (var part in path.Split('/').Reverse())
            {
                if (t == null || t.name != part) return false;
                t = t.parent;
            }
            return true;
        }

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type);
            Add(c);
            if (activeInHierarchy) c.Wake();
            return c;
        }

        void Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (includeInactive || activeInHierarchy)
                if (GetComponent(typeof(T)) is Component c) return (T)(object)c;
            foreach (var child in transform.children)
                if (child.gameObject.GetComponentInChildren<T>(includeInactive) is T found) return found;
            return default;
        }

        /// <summary>
        /// A tag nobody defined just compares unequal here, while Unity logs an error for it.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>
        /// Turning an object off sends no OnDisable to its components or children, unlike Unity;
        /// only turning on reaches them, through Activate.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (activeInHierarchy) Activate();
        }

        internal void Activate()
        {
            foreach (var c in components.ToArray()) c.Wake();
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Activate();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in components.ToArray()) received |= c.Receive(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        internal IEnumerable<GameObject> Tree() =>
            transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

        /// <summary>
        /// MemberwiseClone copies every field, private unserialized ones included, and shares lists
        /// and arrays with the original, whereas Unity copies only serialized fields; only fields
        /// holding a single Object are remapped to the copies here, not references inside arrays or
        /// lists as in Unity.
        /// </summary>
        internal GameObject Copy(Transform parent, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<object, object>();
            var copy = CopyTree(map);
            foreach (var c in copy.Tree().SelectMany(o => o.components))
                for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
            copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy) copy.Activate();
            return copy;
        }

        GameObject CopyTree(Dictionary<object, object> map)
        {
            var copy = new GameObject(map.Count == 0 ? name + "(Clone)" : name) { tag = tag, layer = layer, activeSelf = activeSelf };
            map[this] = copy;
            var t = copy.transform;
            (t.localPosition, t.localRotation, t.localScale) = (transform.localPosition, transform.localRotation, transform.localScale);
            map[transform] = t;
            foreach (var c in components.Skip(1))
            {
                var clone = c.Clone();
                copy.Add(clone);
                map[c] = clone;
            }
            foreach (var child in transform.children.ToArray())
                child.gameObject.CopyTree(map).transform.SetParent(t, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool Dead => destroyed || gameObject.destroyed;
        internal bool awoken, started;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            gameObject.SendMessage(methodName, value, options);

        internal Component Clone()
        {
            var c = (Component)MemberwiseClone();
            c.awoken = c.started = false;
            return c;
        }

        internal virtual void Wake() { }

        static readonly Dictionary<(Type, string), MethodInfo> receivers = new Dictionary<(Type, string), MethodInfo>();

        internal bool Receive(string methodName, object value)
        {
            var key = (GetType(), methodName);
            if (!receivers.TryGetValue(key, out var method))
                receivers[key] = method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1 && m.DeclaringType.Assembly != typeof(Object).Assembly);
            if (method == null) return false;
            try
            {
                var result = method.Invoke(this, method.GetParameters().Length == 1 ? new[] { value } : null);
                if (result is IEnumerator routine && this is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
            return true;
        }
    }

    public class Behaviour : Component
    {
        bool enabledSelf = true;

        public bool enabled
        {
            get => enabledSelf;
            // Disabling sends no OnDisable here, unlike Unity; enabling sends OnEnable, and Awake
            // the first time, if the object is active in the hierarchy.
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (value && gameObject.activeInHierarchy) Wake();
            }
        }

        public bool isActiveAndEnabled => enabled && !Dead && gameObject.activeInHierarchy;

        internal override void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Receive("Awake", null);
            }
            if (enabled) Receive("OnEnable", null);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// On an inactive object the routine is silently never run, where Unity logs an error and
        /// refuses to start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            if (coroutine.Advance()) Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;

        public void StopAllCoroutines() => Engine.coroutines.ForEach(c => c.done |= c.owner == this);
    }

    public sealed class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                    return;
                }
                var (local, scale) = (Quaternion.Inverse(parent.rotation) * (value - parent.position), parent.lossyScale);
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            // Only world position and rotation are kept; localScale stays as it was, whereas Unity
            // also adjusts it to keep the world scale.
            var (worldPosition, worldRotation) = (position, rotation);
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) (position, rotation) = (worldPosition, worldRotation);
        }

        /// <summary>
        /// Only a direct child with exactly this name matches, so a path such as "a/b" gives null
        /// here, while Unity follows it down the hierarchy.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
        public IEnumerator GetEnumerator() => children.GetEnumerator();

        public void Rotate(Vector3 axis, float angle) => localRotation *= Quaternion.AngleAxis(angle, axis);
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        int frame;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) => (this.owner, this.routine) = (owner, routine);

        /// <summary>Runs the routine to its next yield if it is due; false once it has ended.</summary>
        internal bool Advance()
        {
            if (done || owner == null || !owner.gameObject.activeInHierarchy) return false;
            // Only a Coroutine and WaitForSeconds are waited on specially; a yielded IEnumerator,
            // which Unity runs as a nested routine, and any other value just wait one frame.
            if (frame == Engine.frame && frame > 0 || Time.time < resumeAt || routine.Current is Coroutine { done: false })
                return true;
            frame = Engine.frame;
            if (!routine.MoveNext()) return !(done = true);
            if (routine.Current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
            return true;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) => this.type = type;
    }
}
