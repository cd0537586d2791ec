// Stand-in for the Unity engine: objects, game objects, components, transforms and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives the bare name here, while Unity's ToString adds the type in parentheses after the
        /// name.
        /// </summary>
        public override string ToString() => name;

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target) => Engine.GameObjectOf(target).Root.kept = true;

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, Quaternion.identity, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Engine.Instantiate(original, position, rotation, parent);

        public static T FindObjectOfType<T>() where T : Object => (T)Engine.Find(typeof(T)).FirstOrDefault();

        public static T FindAnyObjectByType<T>() where T : Object => (T)Engine.Find(typeof(T)).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => Engine.Find(type).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        // A prefab asset belongs to no scene; a kept root lives through scene loads.
        internal bool asset, kept;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal GameObject Root => transform.parent == null ? this : transform.parent.gameObject.Root;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(r.type) == null)
                {
                    AddComponent(r.type);
                }
            }
            return Attach((Component)Activator.CreateInstance(type, true));
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            Engine.components.Add(component);
            return component;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// A tag that is not defined just compares unequal and gives false in this stub, unlike
        /// Unity, which also reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        // An inactive object and its children get no messages, and their coroutines stop.
        public void SetActive(bool value)
        {
            // Only stores the flag and stops coroutines, sending no OnDisable or OnEnable, unlike
            // Unity, which calls them on the affected behaviours during SetActive.
            activeSelf = value;
            if (!value)
            {
                Engine.StopCoroutines(c => !c.owner.gameObject.activeInHierarchy);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so changing it calls no OnEnable or OnDisable, unlike Unity, whose
        /// enabled property calls them.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(c => c == routine);

        public void StopAllCoroutines() => Engine.StopCoroutines(c => c.owner == this);
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int frame;
        internal double until;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform() { }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position, scale = lossyScale;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = parent == null ? scale : new Vector3(scale.x / parent.lossyScale.x, scale.y / parent.lossyScale.y, scale.z / parent.lossyScale.z);
            }
        }

        N.Matrix4x4 LocalToWorld
        {
            get
            {
                N.Matrix4x4 local = N.Matrix4x4.CreateScale(localScale) * N.Matrix4x4.CreateFromQuaternion(localRotation)
                    * N.Matrix4x4.CreateTranslation(localPosition);
                return parentTransform == null ? local : local * parentTransform.LocalToWorld;
            }
        }

        public Vector3 position
        {
            get => LocalToWorld.Translation;
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        /// <summary>
        /// Private here, unlike Unity, where lossyScale is a public read-only property.
        /// </summary>
        Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => N.Vector3.Transform(point, LocalToWorld);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            N.Matrix4x4.Invert(LocalToWorld, out N.Matrix4x4 inverse);
            return N.Vector3.Transform(point, inverse);
        }

        public Vector3 TransformVector(Vector3 vector) => N.Vector3.TransformNormal(vector, LocalToWorld);

        // Degrees, about the transform's own axes.
        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);

        // Moves in the transform's own space.
        public void Translate(Vector3 translation) => position += rotation * translation;

        /// <summary>
        /// Matches only a direct child's exact name, unlike Unity, whose Find also follows a path
        /// of child names separated by "/".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => !c.destroyed && c.gameObject.name == name);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped, unlike Unity, which keeps it in the attribute's header
        /// field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type) { this.type = type; }
    }
}
