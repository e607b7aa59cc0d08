// Stand-in for the Unity engine's object model: Object lifetime, GameObject, Component, Behaviour, MonoBehaviour and
// their messages, Transform, Time, Random, Debug, Resources, and the frame loop that a host drives (EngineLoop, not
// Unity's). Plain: only what the mod, the game stand-in and the host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly HashSet<Object> Live = new HashSet<Object>();
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool Destroyed, DestroyPending, Persistent;
        private string _name;
        public Object() { Live.Add(this); }
        public virtual string name { get => _name ?? ""; set => _name = value; }
        public int GetInstanceID() => _id;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override bool Equals(object o) => o is Object other ? this == other : o == null && Destroyed;
        public override int GetHashCode() => _id;
        private static bool Dead(Object o) => ReferenceEquals(o, null) || o.Destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void Destroy(Object o) => Destroy(o, 0f);
        /// <summary>
        /// The delay t is ignored here. The object is always destroyed at the end of the current
        /// frame, whereas Unity waits t seconds before destroying it.
        /// </summary>
        public static void Destroy(Object o, float t)
        {
            if (Dead(o) || o.DestroyPending) return;
            o.DestroyPending = true;
            EngineLoop.Pending.Add(o);
        }
        public static void DestroyImmediate(Object o)
        {
            if (Dead(o)) return;
            o.DestroyNow();
        }
        internal virtual void DestroyNow() { Destroyed = true; Live.Remove(this); }
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o is Component c ? c.gameObject : o as GameObject;
            if (go != null) go.transform.root.gameObject.Persistent = true;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, false, t => t.SetPositionAndRotation(position, rotation));
        /// <summary>
        /// Inactive GameObjects themselves are returned here, since only components are filtered by
        /// activeInHierarchy. Unity's FindObjectsOfType leaves out inactive GameObjects as well.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Live.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();

        private static Object Clone(Object original, Transform parent, bool worldStays, Action<Transform> place = null)
        {
            if (original is GameObject go) return GameObject.CloneTree(go, parent, worldStays, place);
            if (original is Component c) return GameObject.CloneTree(c.gameObject, parent, worldStays, place).GetComponent(c.GetType());
            var copy = (Object)original.MemberwiseClone();
            copy.Destroyed = copy.DestroyPending = copy.Persistent = false;
            Live.Add(copy);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); Live.Add(o); return o; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;
        private int _layer;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(new Transform());
            foreach (var t in components) AddComponent(t);
        }
        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored as given. Unity logs an error for a layer outside 0 to 31 and keeps
        /// the old one.
        /// </summary>
        public int layer { get => _layer; set => _layer = value; }
        /// <summary>
        /// Any string is accepted. Unity throws when a tag that is not defined in the project is
        /// set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (!was && activeInHierarchy) Wake(this);
            else if (was && !activeInHierarchy) Sleep(this);
        }

        internal static void Wake(GameObject go)
        {
            if (!go._active) return;
            foreach (var c in go.Components.ToArray()) if (c is Behaviour b && !b.Destroyed) b.Activate();
            foreach (var child in go.transform.Children.ToArray()) Wake(child.gameObject);
        }

        internal static void Sleep(GameObject go)
        {
            if (!go._active) return;
            foreach (var c in go.Components.ToArray()) if (c is Behaviour b && b.Awoken && b.enabled) b.Message("OnDisable");
            foreach (var child in go.transform.Children.ToArray()) Sleep(child.gameObject);
        }

        private void Attach(Component c)
        {
            c.Owner = this;
            Components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform r) return r;
                var rect = new RectTransform();
                rect.TakeOver(transform);
                rect.Owner = this;
                Components[0] = rect;
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            c.OnAdded();
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (c is Behaviour b && activeInHierarchy) b.Activate();
            return c;
        }

        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.Destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => Components.Where(c => !c.Destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        private static void Collect<T>(GameObject go, bool inactive, List<T> list)
        {
            if (!inactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children) Collect(child.gameObject, inactive, list);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }


        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }

        internal override void DestroyNow()
        {
            if (Destroyed) return;
            foreach (var child in transform.Children.ToArray()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in Components.ToArray().Reverse())
            {
                if (c is Behaviour b && b.Awoken)
                {
                    if (wasActive && b.enabled) b.Message("OnDisable");
                    b.Message("OnDestroy");
                }
                c.Destroyed = true;
                Live.Remove(c);
            }
            transform.SetParent(null, false);
            base.DestroyNow();
        }

        /// <summary>Copies a whole hierarchy with its components; references inside the copy point at the copies.</summary>
        internal static GameObject CloneTree(GameObject original, Transform parent, bool worldStays, Action<Transform> place)
        {
            var map = new Dictionary<Object, Object>();
            var root = CopyObjects(original, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src) ((Component)pair.Value).CopyFrom(src, map);
            root.name = original.name + "(Clone)";
            // Placed before it wakes, so its Awake sees where it stands.
            bool active = root._active;
            root._active = false;
            root.transform.SetParent(parent, worldStays);
            place?.Invoke(root.transform);
            root._active = active;
            if (root.activeInHierarchy) Wake(root);
            return root;
        }

        private static GameObject CopyObjects(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { _layer = src._layer, _active = src._active, tag = src.tag };
            map[src] = go;
            map[src.transform] = go.transform;
            if (src.transform is RectTransform) go.AddComponent(typeof(RectTransform));
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.Components.Skip(1))
            {
                if (c.Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                copy.OnAdded();
                map[c] = copy;
            }
            foreach (var child in src.transform.Children)
                CopyObjects(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        internal GameObject Owner;
        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;
        public override string name { get => Owner.name; set => Owner.name = value; }
        public string tag { get => Owner.tag; set => Owner.tag = value; }
        internal virtual void OnAdded() { }
        public Component GetComponent(Type t) => Owner.GetComponent(t);
        public T GetComponent<T>() => Owner.GetComponent<T>();
        public T[] GetComponents<T>() => Owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => Owner.GetComponentInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (Destroyed) return;
            // Destroying a Transform tears down its whole GameObject here. Unity refuses to
            // destroy a Transform and logs an error instead.
            if (this is Transform) { Owner.DestroyNow(); return; }
            if (this is Behaviour b && b.Awoken)
            {
                if (b.enabled && Owner.activeInHierarchy) b.Message("OnDisable");
                b.Message("OnDestroy");
            }
            Owner.Components.Remove(this);
            base.DestroyNow();
        }

        /// <summary>
        /// The copy Instantiate makes. Engine components take every field; scripts take their public and
        /// [SerializeField] fields, as Unity serialises them. Either way references into the copied hierarchy are
        /// pointed at the copies.
        /// </summary>
        internal virtual void CopyFrom(Component src, Dictionary<Object, Object> map)
        {
            bool script = this is MonoBehaviour;
            if (src is Behaviour from) ((Behaviour)this).enabled = from.enabled;
            for (var type = GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && script) continue;
                    if (script && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.IsNotSerialized) continue;
                    // A value that is neither an Object, an array nor a generic list goes through
                    // Remap unchanged. So an instance of a plain class, a dictionary included, is
                    // shared by the clone and its source. Unity serialises [Serializable] class
                    // fields by value and leaves dictionaries at their defaults.
                    f.SetValue(this, Remap(f.GetValue(src), map));
                }
        }

        internal static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var copy) ? copy : value;
            if (value is Array source)
            {
                var arr = (Array)source.Clone();
                if (!arr.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                return arr;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copyList = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copyList.Add(Remap(item, map));
                return copyList;
            }
            return value;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool Awoken, Started;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (Awoken && Owner.activeInHierarchy) Message(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => _enabled && !Destroyed && Owner.activeInHierarchy;
        internal void Activate()
        {
            if (!Awoken)
            {
                Awoken = true;
                if (this is MonoBehaviour) EngineLoop.Behaviours.Add((MonoBehaviour)this);
                Message("Awake");
            }
            if (_enabled && !Destroyed) Message("OnEnable");
        }
        internal virtual void Message(string name) { }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Find(Type type, string name)
        {
            if (!Methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[(type, name)] = m;
            }
            return m;
        }
        internal override void Message(string name)
        {
            var m = Find(GetType(), name);
            if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
        internal bool Has(string name) => Find(GetType(), name) != null;
    }


    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal void TakeOver(Transform old)
        {
            _parent = old._parent;
            if (_parent != null) _parent.Children[_parent.Children.IndexOf(old)] = this;
            Children.AddRange(old.Children);
            foreach (var c in Children) c._parent = this;
            localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
        }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int i) => Children[i];
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            _parent?.Children.Remove(this);
            _parent = p;
            p?.Children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            // Moving into an active hierarchy wakes what slept, as SetActive does.
            if (!Destroyed && !was && gameObject.activeInHierarchy) GameObject.Wake(gameObject);
            else if (!Destroyed && was && !gameObject.activeInHierarchy) GameObject.Sleep(gameObject);
        }
        private static float Div(float a, float b) => Math.Abs(b) < 1e-9f ? a : a / b;

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent == null ? local : _parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position);
        public void LookAt(Transform target) => LookAt(target.position);

        internal override void CopyFrom(Component src, Dictionary<Object, Object> map) { }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The frame loop, driven by a host (not part of Unity's API): FixedUpdate at fixedDeltaTime steps with the
    /// physics after it, then Update, LateUpdate and the destroys left for the end of the frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> Pending = new List<Object>();
        private static float _fixedDue;

        public static void Frame(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.time += Time.deltaTime;
            // dt is never capped, so a long frame runs as many fixed steps as it needs. For
            // example, dt 1 with fixedDeltaTime 0.02 runs 50 fixed steps. Unity caps the frame's
            // time at Time.maximumDeltaTime.
            _fixedDue += Time.deltaTime;
            float now = Time.time, step = Time.deltaTime;
            while (_fixedDue >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedDue -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                // Time.time is left at the frame's time during these steps. Unity returns
                // fixedTime from Time.time inside FixedUpdate.
                Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.time = now; Time.deltaTime = step;
            Each("Update");
            Each("LateUpdate");
            ParticleSystem.StepAll(Time.deltaTime);
            EndOfFrame();
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += dt) Frame(dt);
        }

        public static void EndOfFrame()
        {
            while (Pending.Count > 0)
            {
                var o = Pending[0];
                Pending.RemoveAt(0);
                Object.DestroyImmediate(o);
            }
            Behaviours.RemoveAll(b => b.Destroyed);
        }

        private static void Each(string message)
        {
            foreach (var b in Behaviours.ToArray())
            {
                if (b.Destroyed || !b.isActiveAndEnabled) continue;
                if (!b.Started) { b.Started = true; b.Message("Start"); if (b.Destroyed || !b.isActiveAndEnabled) continue; }
                b.Message(message);
            }
        }

        /// <summary>Destroys every object, persistent ones too: a fresh start for a test.</summary>
        public static void Reset()
        {
            foreach (var go in Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null).ToList())
                Object.DestroyImmediate(go);
            Object.Live.Clear();
            Behaviours.Clear(); Pending.Clear();
            // The clock runs on, as it does for a process that leaves one world and starts another.
            _fixedDue = 0f;
        }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with a fixed 1, so every run draws the same sequence. Unity seeds its generator
        /// differently at each start.
        /// </summary>
        private static System.Random _rng = new System.Random(1);
        public static float value => (float)_rng.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : _rng.Next(min, max);
        public static float Range(float min, float max) => min + (float)_rng.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object m) => Console.WriteLine("[Info   : Unity Log] " + m);
        public static void LogWarning(object m) => Console.WriteLine("[Warning: Unity Log] " + m);
        public static void LogError(object m) => Console.WriteLine("[Error  : Unity Log] " + m);
        public static void LogException(Exception e) => Console.WriteLine("[Error  : Unity Log] " + e);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().Where(o => !o.Destroyed).ToArray();
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always reports Vulkan, whatever the machine has. Unity reports the device actually in
        /// use.
        /// </summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Vulkan;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Metal = 16, Vulkan = 21 }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
