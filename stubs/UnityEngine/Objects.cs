// Stand-in for the Unity engine: objects, game objects, components, the transform hierarchy,
// time and the frame loop that the host steps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { DontUnloadUnusedAsset = 32, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None = 0 }
    public enum FindObjectsInactive { Include = 1 }

    public class Object
    {
        // every object not yet destroyed, in the order it was made
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;
        private string _name = "";

        public Object() { Live.Add(this); }

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        // a destroyed object equals null, as in Unity
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destruction happens at once here. Children go first, and each behaviour's OnDestroy runs
        /// during the call. Unity delays destruction to the end of the frame, so in Unity the
        /// object still compares as live until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Children.ToArray()) Destroy(child.gameObject);
                foreach (Component c in go.Components.ToArray()) Destroy(c);
                go.transform.SetParent(null, false);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour) Engine.Call(c, "OnDestroy");
                c.gameObject.Components.Remove(c);
            }
            obj._destroyed = true;
            Live.Remove(obj);
        }

        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) =>
            Live.Where(o => type.IsInstanceOfType(o) && Active(o)).ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            Live.OfType<T>().Where(o => findObjectsInactive == FindObjectsInactive.Include || Active(o)).ToArray();

        private static bool Active(Object o) =>
            o is GameObject go ? go.activeInHierarchy : !(o is Component c) || c.gameObject.activeInHierarchy;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
        }

        public int layer { get; set; }
        public Transform transform { get; internal set; }
        public bool activeSelf { get; private set; } = true;
        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// No OnEnable or OnDisable is called here, unlike Unity.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            Components.Add(c);
            // Awake runs here even when the object is inactive. Unity waits until the object first
            // becomes active.
            if (c is MonoBehaviour) Engine.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.Components.OfType<T>());
                foreach (Transform child in t.Children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        internal Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parent == null ? q : parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent != null) p = parent.InverseTransformPoint(p);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
            localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// Only direct children with exactly this name are found. Unity's Find also accepts a path
        /// of names separated by slashes.
        /// </summary>
        public Transform Find(string n) => Children.FirstOrDefault(c => c.name == n);

        public bool IsChildOf(Transform p) => this == p || (parent != null && parent.IsChildOf(p));
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Every frame lasts exactly 0.02 s here. In Unity this is the measured time of the last
        /// frame.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    // Not Unity's: what the engine does each frame, stepped by the host.
    public static class Engine
    {
        public static void Step()
        {
            Time.time += Time.deltaTime;
            MonoBehaviour[] all = Object.Live.OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour b in all)
                if (Runs(b) && !b.Started) { b.Started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in all) if (Runs(b)) Call(b, "Update");
            foreach (MonoBehaviour b in all) if (Runs(b)) Call(b, "LateUpdate");
        }

        private static bool Runs(MonoBehaviour b) => b != null && b.gameObject.activeInHierarchy;

        // calls a behaviour's message method by reflection; what it throws is written out
        internal static void Call(object target, string method)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(target, null); }
            catch (TargetInvocationException ex) { Console.WriteLine(ex.InnerException.GetType().Name + ": " + ex.InnerException.Message); }
        }
    }
}
