// Stand-in for UnityEngine's object model (engine): Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject and Transform. Lifetime rules (messages, clone, destroy) live in Engine.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        private static int s_nextInstanceId;
        internal int m_unityId = ++s_nextInstanceId;
        internal string m_unityName = "";
        internal bool m_unityDestroying;
        internal bool m_unityDestroyed;

        // A component shares its GameObject's name, as in Unity.
        public string name
        {
            get => this is Component component && !ReferenceEquals(component.m_unityGameObject, null) ? component.m_unityGameObject.m_unityName : m_unityName;
            set
            {
                if (this is Component component && !ReferenceEquals(component.m_unityGameObject, null)) component.m_unityGameObject.m_unityName = value ?? "";
                else m_unityName = value ?? "";
            }
        }

        public int GetInstanceID() => m_unityId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // A destroyed object compares equal to null, as in Unity.
        internal static bool IsNull(Object value) => ReferenceEquals(value, null) || value.m_unityDestroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object value) => !IsNull(value);
        /// <summary>
        /// Equals is plain reference identity, so a destroyed object's Equals(null) gives false in
        /// this stub, unlike Unity, where Equals compares as == does and a destroyed object equals
        /// null.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => m_unityId;

        public static T Instantiate<T>(T original) where T : Object =>
            (T)Engine.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Engine.Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Engine.Clone(original, null, false, true, position, rotation);

        // Without a delay the object goes at the end of the current frame (at once between frames).
        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// Only Behaviour types can be looked up here, unlike Unity, whose FindObjectOfType accepts
        /// any Object type.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Behaviour => (T)Engine.LiveBehaviours().Find(behaviour => behaviour is T && Engine.Runs(behaviour));
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        // Set on asset-bundle prefabs: they live outside the scene, so they never wake or update.
        internal bool m_asset;

        public GameObject(string name)
        {
            m_unityName = name ?? "";
            m_transform = new Transform { m_unityGameObject = this };
            m_components.Add(m_transform);
        }
        internal GameObject(string name, Transform transform)
        {
            m_unityName = name;
            m_transform = transform;
            if (transform != null) { transform.m_unityGameObject = this; m_components.Add(transform); }
        }

        public Transform transform => m_transform;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_unityDestroyed) return false;
                for (Transform t = m_transform; !ReferenceEquals(t, null); t = t.m_parent)
                {
                    if (!t.m_unityGameObject.m_activeSelf || t.m_unityGameObject.m_asset) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() => Engine.GetComponent<T>(this);
        public T GetComponentInChildren<T>(bool includeInactive = false) => Engine.GetComponentInChildren<T>(this, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Engine.GetComponentsInChildren<T>(this, includeInactive);
        public T GetComponentInParent<T>() => Engine.GetComponentInParent<T>(this);
    }

    public partial class Component : Object
    {
        internal GameObject m_unityGameObject;
        internal bool m_unityAwoken;
        internal bool m_unityStarted;

        public GameObject gameObject => m_unityGameObject;
        public Transform transform => m_unityGameObject?.m_transform;

        public T GetComponent<T>() => Engine.GetComponent<T>(m_unityGameObject);
        public T GetComponentInChildren<T>(bool includeInactive = false) => Engine.GetComponentInChildren<T>(m_unityGameObject, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Engine.GetComponentsInChildren<T>(m_unityGameObject, includeInactive);
        public T GetComponentInParent<T>() => Engine.GetComponentInParent<T>(m_unityGameObject);
    }

    public partial class Behaviour : Component
    {
        internal bool m_unityEnabled = true;

        // Turning a live behaviour on or off sends OnEnable or OnDisable, as in Unity.
        public bool enabled
        {
            get => m_unityEnabled;
            set
            {
                if (m_unityEnabled == value) return;
                m_unityEnabled = value;
                if (m_unityAwoken && !m_unityDestroyed && m_unityGameObject != null && m_unityGameObject.activeInHierarchy)
                {
                    Engine.SendMessage(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.SendMessage(instance, "Awake");
            Engine.SendMessage(instance, "OnEnable");
            return instance;
        }
    }

    public partial class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value.Normalized(); }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Vector3 position
        {
            get => ReferenceEquals(m_parent, null) ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = ReferenceEquals(m_parent, null) ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => ReferenceEquals(m_parent, null) ? m_localRotation : (m_parent.rotation * m_localRotation).Normalized();
            set => m_localRotation = (ReferenceEquals(m_parent, null) ? value : Quaternion.Inverse(m_parent.rotation) * value).Normalized();
        }
        // Product of the scales up the chain (exact without rotated, non-uniform parents).
        public Vector3 lossyScale => ReferenceEquals(m_parent, null) ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; !ReferenceEquals(t, null); t = t.m_parent) if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent)) return;
            if (!ReferenceEquals(parent, null) && parent.IsChildOf(this)) return;
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            bool wasActive = m_unityGameObject.activeInHierarchy;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                m_localScale = ReferenceEquals(parent, null) ? worldScale : Engine.DivideScale(worldScale, parent.lossyScale);
            }
            if (wasActive != m_unityGameObject.activeInHierarchy) Engine.ActivationChanged(m_unityGameObject, !wasActive);
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 inParent = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
            return ReferenceEquals(m_parent, null) ? inParent : m_parent.TransformPoint(inParent);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 inParent = ReferenceEquals(m_parent, null) ? position : m_parent.InverseTransformPoint(position);
            return Engine.DivideScale(Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition), m_localScale);
        }
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 inParent = ReferenceEquals(m_parent, null) ? vector : m_parent.InverseTransformVector(vector);
            return Engine.DivideScale(Quaternion.Inverse(m_localRotation) * inParent, m_localScale);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class DefaultExecutionOrderAttribute : Attribute
    {
        public DefaultExecutionOrderAttribute(int order) { this.order = order; }
        public int order { get; }
    }
}
