// Stand-in for Unity's UnityEngine core: Object, GameObject, Component, Transform, MonoBehaviour life cycle, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed, destroyPending;

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original);

        static Object Clone(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var src = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                var pairs = new List<(Component, Component)>();
                var copy = CloneTree(src, map, pairs);
                copy.name = src.name + "(Clone)";
                foreach (var (s, d) in pairs) CopyFields(s, d, map);
                Lifecycle.Refresh(copy);
                return (Object)map[original];
            }
            var clone = (Object)original.MemberwiseClone();
            clone.destroyed = clone.destroyPending = false;
            return clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag };
            go.self = src.self;
            map[src] = go; map[src.transform] = go.transform;
            pairs.Add((src.transform, go.transform));
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = go; go.comps.Add(n);
                map[c] = n; pairs.Add((c, n));
            }
            foreach (var child in src.children)
                if (!child.destroyed) CloneTree(child, map, pairs).Attach(go);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            // Copies every instance field, private and unserialized ones included, whereas Unity's
            // Instantiate copies only serialized fields and leaves the rest at their defaults;
            // values other than Unity objects, events, arrays and generic lists, such as
            // dictionaries or plain class instances, end up shared by original and copy.
            for (var t = src.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(dst, MapValue(f.GetValue(src), map));
        }

        static object MapValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return e.CloneFor(map);
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(MapValue(arr.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(MapValue(x, map));
                    return list;
                default: return v;
            }
        }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.destroyPending) return;
            obj.destroyPending = true;
            StandIn.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target) { } // scenes are only ever added, never unloaded

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in StandIn.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.comps) if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parent;
        internal bool self = true;
        readonly RectTransform _transform;

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, whereas a new GameObject in Unity gets a
            // plain Transform.
            _transform = new RectTransform { go = this };
            comps.Add(_transform);
            StandIn.all.Add(this);
        }

        public Transform transform => _transform;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (parent == null || parent.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (self == value) return;
            self = value;
            Lifecycle.Refresh(this);
        }

        internal void Attach(GameObject newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return _transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            Lifecycle.Update(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Collect(this, includeInactive, r);
            return r.ToArray();
        }
        static void Collect<T>(GameObject go, bool inactive, List<T> r)
        {
            if (go.destroyed || (!inactive && !go.activeInHierarchy)) return;
            foreach (var c in go.comps) if (!c.destroyed && c is T t) r.Add(t);
            foreach (var ch in go.children) Collect(ch, inactive, r);
        }

        public static GameObject Find(string name)
        {
            // Matches the whole name only, whereas Unity's GameObject.Find also accepts a path
            // with slashes.
            foreach (var go in StandIn.all) if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject FindWithTag(string tag)
        {
            foreach (var go in StandIn.all) if (!go.destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, live, started;

        public GameObject gameObject => go;
        /// <summary>
        /// With no setter here, assigning name on a component stores a value this getter never
        /// returns, whereas in Unity it renames the GameObject.
        /// </summary>
        public override string name => go?.name;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        public Vector3 localPosition;

        public Transform parent => go.parent?.transform;
        public int childCount => go.children.Count;
        public Transform GetChild(int index) => go.children[index].transform;
        public Vector3 position
        {
            // Positions simply add up, because rotation and scale, which Unity's Transform
            // applies, don't exist here.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
        public Vector3 TransformPoint(Vector3 point) => position + point;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            go.Attach(newParent?.gameObject);
            if (worldPositionStays) position = world;
            Lifecycle.Refresh(go);
        }

        // Finds a direct child by name ("a/b" walks down), inactive ones included.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var ch in t.go.children) if (!ch.destroyed && ch.name == part) { next = ch.transform; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Ignores anchors, whereas in Unity sizeDelta equals the rect's size only when the anchors
        /// meet.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            StandIn.coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in StandIn.coroutines.ToArray()) if (co.owner == this && co.root == routine) co.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var co in StandIn.coroutines.ToArray()) if (co.owner == this) co.Stop();
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int resumeFrame;
        double resumeTime;
        AsyncOperation waitOp;
        Coroutine waitCo;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner; root = routine; stack.Push(routine);
        }

        internal void Stop() { done = true; StandIn.coroutines.Remove(this); }

        internal bool Ready => StandIn.frame >= resumeFrame && StandIn.time >= resumeTime
            && (waitOp == null || waitOp.isDone) && (waitCo == null || waitCo.done);

        // Runs until the next yield that has to wait; finished or stopped coroutines leave the list.
        internal void Step()
        {
            waitOp = null; waitCo = null; resumeTime = 0;
            while (!done)
            {
                if (stack.Count == 0) { Stop(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                resumeFrame = StandIn.frame + 1;
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds w: resumeTime = StandIn.time + w.seconds - 1e-6; return;
                    case AsyncOperation op: waitOp = op; return;
                    case Coroutine c: waitCo = c; return;
                    default: return;
                }
            }
        }
    }

    // Life cycle messages, called by reflection (private ones too) on MonoBehaviours.
    static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(MonoBehaviour mb, string method, params object[] args)
        {
            var type = mb.GetType();
            if (!cache.TryGetValue((type, method), out var m))
            {
                var sig = args.Length == 0 ? Type.EmptyTypes : new[] { typeof(bool) };
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, sig, null);
                cache[(type, method)] = m;
            }
            if (m == null) return;
            try
            {
                if (m.Invoke(mb, args) is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.comps.ToArray()) Update(c);
            foreach (var ch in go.children.ToArray()) Refresh(ch);
        }

        // Brings one component in line with its object's state: Awake on first activation, then OnEnable/OnDisable.
        internal static void Update(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.destroyed) return;
            var go = c.gameObject;
            if (!mb.awoken && go.activeInHierarchy) { mb.awoken = true; Call(mb, "Awake"); }
            // Components have no enabled flag here, so OnEnable and OnDisable follow only the
            // object's active state, unlike Unity's Behaviour.enabled.
            bool should = mb.awoken && go.activeInHierarchy;
            if (should && !mb.live) { mb.live = true; Call(mb, "OnEnable"); }
            else if (!should && mb.live)
            {
                mb.live = false;
                if (!go.activeInHierarchy) mb.StopAllCoroutines();
                Call(mb, "OnDisable");
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute { }
}
