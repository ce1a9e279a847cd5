// Stand-in for the Unity engine's object model (UnityEngine): Object with the engine's null,
// GameObject, Component, Transform, Behaviour and MonoBehaviour, Time and the yield instructions.
// No rendering, no serialised assets: the host builds each scene in code (see Host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's objects, components and transforms in memory; each new GameObject
    /// registers with Host, which calls their messages and destroys them.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        // A destroyed object compares equal to null and converts to false.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>Destroys a GameObject with its children, or one component, at the end of the frame.</summary>
        public static void Destroy(Object obj) => Host.Destroy(obj);

        public static Object FindObjectOfType(Type type) => Host.Find(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => Host.Find(type).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => Host.Find(typeof(T)).Cast<T>().ToArray();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
            => (T)Host.Instantiate(original, position, rotation, parent);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        /// <summary>
        /// Setting activity here only flips the flag and, on activation, awakes the hierarchy;
        /// Unity also sends OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) Host.Awake(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && inScene && activeInHierarchy && !Host.building) Host.Awake(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public virtual Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>This object's component, else the nearest ancestor's.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>This object's component, else the first one found among its descendants.</summary>
        public T GetComponentInChildren<T>()
        {
            // This stub also searches inactive objects, while Unity's GetComponentInChildren
            // without includeInactive returns only components on active GameObjects.
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public override Transform transform => this;

        /// <summary>Setting the parent keeps the world position and rotation.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        /// <summary>Turns by angle degrees about an axis given in local space.</summary>
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        // No scale in this stand-in, so a vector turns like a direction.
        public Vector3 TransformVector(Vector3 vector) => rotation * vector;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled here only flips the flag; Unity also calls OnEnable or OnDisable on the
        /// script.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>
        /// On an inactive object this stub ends the coroutine silently at its first resume, where
        /// Unity logs an error and does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Func<bool> waiting;
    }

    public class YieldInstruction
    {
        internal Func<bool> keepWaiting;
        internal YieldInstruction() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        /// <summary>The frame's time; inside FixedUpdate, the fixed step's time.</summary>
        public static float time { get; internal set; }
        /// <summary>The frame time; inside FixedUpdate, the fixed step.</summary>
        public static float deltaTime { get; internal set; }
    }
}
