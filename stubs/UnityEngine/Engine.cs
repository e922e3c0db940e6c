// Stand-in for UnityEngine's player loop (engine): Time, the frame step the host calls (EngineLoop.Step), messages
// found by name (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Time
    {
        internal static int s_frames;
        /// <summary>
        /// Time.time here is the number of Step calls times 0.02 s, not real elapsed time; in Unity
        /// it follows the real frame times, scaled by timeScale.
        /// </summary>
        public static float time => (float)(s_frames * 0.02);
        /// <summary>
        /// deltaTime is always 0.02 in this stub, whereas Unity's is the measured duration of the
        /// last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        /// <summary>
        /// fixedDeltaTime is fixed at 0.02 with no setter; Unity's defaults to 0.02 but can be
        /// assigned.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    // Stand-in only: the host calls Step once a frame.
    public static partial class EngineLoop
    {
        // Advances Time by 0.02 s, calls Update on live enabled behaviours of active objects, advances the animators,
        // calls LateUpdate, then ends the delayed destroys whose time has come.
        public static void Step()
        {
            Time.s_frames++;
            Engine.s_inStep = true;
            try
            {
                List<Behaviour> frame = Engine.LiveBehaviours();
                foreach (Behaviour behaviour in frame)
                {
                    if (!(behaviour is MonoBehaviour) || !Engine.Runs(behaviour)) continue;
                    if (!behaviour.m_unityStarted)
                    {
                        behaviour.m_unityStarted = true;
                        Engine.SendMessage(behaviour, "Start");
                        if (!Engine.Runs(behaviour)) continue;
                    }
                    Engine.SendMessage(behaviour, "Update");
                }
                foreach (Behaviour behaviour in frame)
                {
                    if (behaviour is Animator animator && Engine.Runs(animator)) animator.Update(Time.deltaTime);
                }
                foreach (Behaviour behaviour in frame)
                {
                    if (behaviour is MonoBehaviour && behaviour.m_unityStarted && Engine.Runs(behaviour)) Engine.SendMessage(behaviour, "LateUpdate");
                }
            }
            finally
            {
                Engine.s_inStep = false;
            }
            Engine.EndDueDestroys();
        }
    }

    internal static partial class Engine
    {
        internal static bool s_inStep;
        private static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        private static bool s_sorted = true;
        private static readonly List<(Object target, float due)> s_delayed = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> s_orders = new Dictionary<Type, int>();

        internal static bool Runs(Behaviour behaviour) =>
            !behaviour.m_unityDestroyed && behaviour.m_unityAwoken && behaviour.m_unityEnabled && behaviour.m_unityGameObject.activeInHierarchy;

        // Live behaviours in DefaultExecutionOrder, then in the order they were added.
        internal static List<Behaviour> LiveBehaviours()
        {
            s_behaviours.RemoveAll(behaviour => behaviour.m_unityDestroyed);
            if (!s_sorted)
            {
                var indexed = new List<(Behaviour behaviour, int index)>();
                for (int i = 0; i < s_behaviours.Count; i++) indexed.Add((s_behaviours[i], i));
                indexed.Sort((a, b) => Order(a.behaviour) != Order(b.behaviour)
                    ? Order(a.behaviour).CompareTo(Order(b.behaviour)) : a.index.CompareTo(b.index));
                s_behaviours.Clear();
                foreach (var entry in indexed) s_behaviours.Add(entry.behaviour);
                s_sorted = true;
            }
            return new List<Behaviour>(s_behaviours);
        }

        private static int Order(Behaviour behaviour)
        {
            Type type = behaviour.GetType();
            if (!s_orders.TryGetValue(type, out int order))
            {
                order = type.GetCustomAttribute<DefaultExecutionOrderAttribute>(true)?.order ?? 0;
                s_orders[type] = order;
            }
            return order;
        }

        private static void Register(Component component)
        {
            if (component is Behaviour behaviour)
            {
                s_behaviours.Add(behaviour);
                s_sorted = false;
            }
        }

        // Calls a parameterless message method (any visibility) on a MonoBehaviour or ScriptableObject, as Unity
        // does by name. An exception is logged and the frame goes on, as in Unity.
        internal static void SendMessage(Object target, string message)
        {
            if (!(target is MonoBehaviour) && !(target is ScriptableObject)) return;
            MethodInfo method = FindMessage(target.GetType(), message);
            if (method == null) return;
            Invoke(method, target, null);
        }

        internal static void Invoke(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                method.Invoke(target, arguments);
            }
            catch (TargetInvocationException exception)
            {
                Console.WriteLine("[Error  : Unity Log] " + exception.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (s_messages.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            s_messages[(type, message)] = found;
            return found;
        }

        internal static Component AddComponent(GameObject gameObject, Type type)
        {
            if (type == typeof(Transform)) return gameObject.m_transform;
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_unityGameObject = gameObject;
            gameObject.m_components.Add(component);
            Register(component);
            if (gameObject.activeInHierarchy) Awaken(component);
            return component;
        }

        private static void Awaken(Component component)
        {
            if (component.m_unityAwoken || component.m_unityDestroyed) return;
            component.m_unityAwoken = true;
            SendMessage(component, "Awake");
            if (component is Behaviour behaviour && behaviour.m_unityEnabled && !behaviour.m_unityDestroyed && behaviour.m_unityGameObject.activeInHierarchy)
            {
                SendMessage(component, "OnEnable");
            }
        }

        // Wakes or enables (or disables) the components of a tree whose activity in the hierarchy changed.
        internal static void ActivationChanged(GameObject root, bool nowActive)
        {
            // The root's own flag is what changed; below it only objects active by themselves follow.
            var objects = new List<GameObject> { root };
            foreach (Transform child in root.m_transform.m_children.ToArray()) CollectTree(child.m_unityGameObject, objects, false);
            foreach (GameObject gameObject in objects)
            {
                foreach (Component component in gameObject.m_components.ToArray())
                {
                    if (nowActive)
                    {
                        if (!component.m_unityAwoken) Awaken(component);
                        else if (component is Behaviour b && b.m_unityEnabled) SendMessage(b, "OnEnable");
                    }
                    else if (component.m_unityAwoken && component is Behaviour b && b.m_unityEnabled) SendMessage(b, "OnDisable");
                }
            }
        }

        private static void CollectTree(GameObject root, List<GameObject> output, bool includeInactive)
        {
            if (!includeInactive && !root.m_activeSelf) return;
            output.Add(root);
            foreach (Transform child in root.m_transform.m_children.ToArray()) CollectTree(child.m_unityGameObject, output, includeInactive);
        }

        internal static T GetComponent<T>(GameObject gameObject)
        {
            if (ReferenceEquals(gameObject, null)) return default;
            foreach (Component component in gameObject.m_components)
            {
                if (!component.m_unityDestroyed && component is T match) return match;
            }
            return default;
        }

        // Children whose own activity (below the searched object) is off are skipped unless includeInactive.
        internal static T[] GetComponentsInChildren<T>(GameObject gameObject, bool includeInactive)
        {
            var result = new List<T>();
            if (ReferenceEquals(gameObject, null)) return result.ToArray();
            var objects = new List<GameObject>();
            CollectTree(gameObject, objects, includeInactive);
            foreach (GameObject item in objects)
            {
                foreach (Component component in item.m_components)
                {
                    if (!component.m_unityDestroyed && component is T match) result.Add(match);
                }
            }
            return result.ToArray();
        }

        internal static T GetComponentInChildren<T>(GameObject gameObject, bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(gameObject, includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        internal static T GetComponentInParent<T>(GameObject gameObject)
        {
            for (Transform t = gameObject?.m_transform; !ReferenceEquals(t, null); t = t.m_parent)
            {
                T found = GetComponent<T>(t.m_unityGameObject);
                if (found != null) return found;
            }
            return default;
        }

        internal static Vector3 DivideScale(Vector3 value, Vector3 scale) => new Vector3(
            scale.x == 0f ? 0f : value.x / scale.x, scale.y == 0f ? 0f : value.y / scale.y, scale.z == 0f ? 0f : value.z / scale.z);

        internal static void Destroy(Object target, float delay)
        {
            if (ReferenceEquals(target, null) || target.m_unityDestroyed) return;
            // Outside Step, a Destroy with no delay takes effect at once in this stub, unlike
            // Unity, where Destroy always waits until after the current Update loop; during Step
            // it is queued and ended by EndDueDestroys at the end of the frame.
            if (delay <= 0f && !s_inStep) DestroyNow(target);
            else s_delayed.Add((target, Time.time + Math.Max(0f, delay)));
        }

        internal static void EndDueDestroys()
        {
            var due = new List<Object>();
            s_delayed.RemoveAll(entry =>
            {
                if (entry.due > Time.time + 1e-4f) return false;
                due.Add(entry.target);
                return true;
            });
            foreach (Object target in due) DestroyNow(target);
        }

        internal static void DestroyNow(Object target)
        {
            if (ReferenceEquals(target, null) || target.m_unityDestroyed || target.m_unityDestroying) return;
            switch (target)
            {
                case GameObject gameObject:
                    DestroyTree(gameObject);
                    break;
                case Transform _:
                    // Unity refuses to destroy a Transform on its own.
                    break;
                case Component component:
                    component.m_unityDestroying = true;
                    if (component.m_unityAwoken && component is Behaviour b && b.m_unityEnabled && component.m_unityGameObject.activeInHierarchy) SendMessage(b, "OnDisable");
                    if (component.m_unityAwoken) SendMessage(component, "OnDestroy");
                    component.m_unityGameObject.m_components.Remove(component);
                    component.m_unityDestroyed = true;
                    break;
                default:
                    target.m_unityDestroying = true;
                    SendMessage(target, "OnDisable");
                    SendMessage(target, "OnDestroy");
                    target.m_unityDestroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject root)
        {
            var objects = new List<GameObject>();
            CollectTree(root, objects, true);
            bool active = root.activeInHierarchy;
            foreach (GameObject gameObject in objects)
            {
                gameObject.m_unityDestroying = true;
                foreach (Component component in gameObject.m_components) component.m_unityDestroying = true;
            }
            foreach (GameObject gameObject in objects)
            {
                bool objectActive = active && gameObject.activeInHierarchy;
                foreach (Component component in gameObject.m_components.ToArray())
                {
                    if (objectActive && component.m_unityAwoken && component is Behaviour b && b.m_unityEnabled) SendMessage(b, "OnDisable");
                }
            }
            foreach (GameObject gameObject in objects)
            {
                foreach (Component component in gameObject.m_components.ToArray())
                {
                    if (component.m_unityAwoken) SendMessage(component, "OnDestroy");
                }
            }
            root.m_transform.m_parent?.m_children.Remove(root.m_transform);
            root.m_transform.m_parent = null;
            foreach (GameObject gameObject in objects)
            {
                foreach (Component component in gameObject.m_components) component.m_unityDestroyed = true;
                gameObject.m_unityDestroyed = true;
            }
        }

        // Instantiate: a GameObject (or a component's GameObject) is cloned with its whole tree; any other object
        // (a ScriptableObject, a material...) is cloned alone.
        internal static Object Clone(Object original, Transform parent, bool worldStays, bool placed, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.m_unityGameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (sourceRoot == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.m_unityName = original.m_unityName + "(Clone)";
                SendMessage(copy, "Awake");
                SendMessage(copy, "OnEnable");
                return copy;
            }

            var pairs = new List<(Component source, Component copy)>();
            GameObject root = CloneObjects(sourceRoot, map, pairs);
            foreach (var pair in pairs) CopyFields(pair.source, pair.copy, map);
            root.m_unityName = sourceRoot.m_unityName + "(Clone)";

            Transform source = sourceRoot.m_transform, target = root.m_transform;
            target.m_parent = parent;
            parent?.m_children.Add(target);
            if (placed)
            {
                target.position = position;
                target.rotation = rotation;
            }
            else if (parent != null && worldStays)
            {
                target.position = source.position;
                target.rotation = source.rotation;
                target.m_localScale = DivideScale(source.lossyScale, parent.lossyScale);
            }

            foreach (var pair in pairs) Register(pair.copy);
            if (root.activeInHierarchy) ActivationChanged(root, true);
            return (Object)map[original];
        }

        private static GameObject CloneObjects(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.m_unityName, null) { m_activeSelf = source.m_activeSelf };
            map[source] = copy;
            foreach (Component component in source.m_components)
            {
                if (component.m_unityDestroyed) continue;
                Component clone = component is Transform ? new Transform() : (Component)Activator.CreateInstance(component.GetType(), true);
                clone.m_unityGameObject = copy;
                copy.m_components.Add(clone);
                if (clone is Transform transform) copy.m_transform = transform;
                map[component] = clone;
                pairs.Add((component, clone));
            }
            foreach (Transform child in source.m_transform.m_children)
            {
                GameObject childCopy = CloneObjects(child.m_unityGameObject, map, pairs);
                childCopy.m_transform.m_parent = copy.m_transform;
                copy.m_transform.m_children.Add(childCopy.m_transform);
            }
            return copy;
        }

        // Copies the fields Unity serializes: the public fields of scripts (not readonly, not [NonSerialized]) and all
        // state of these engine stand-ins. Objects of the cloned tree are remapped to their clones, other objects (assets)
        // stay; lists, arrays and plain data classes are copied deeply, so a clone's data is its own.
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            if (source is Transform sourceTransform)
            {
                var targetTransform = (Transform)target;
                targetTransform.m_localPosition = sourceTransform.m_localPosition;
                targetTransform.m_localRotation = sourceTransform.m_localRotation;
                targetTransform.m_localScale = sourceTransform.m_localScale;
                return;
            }
            for (Type type = source.GetType(); type != null && type != typeof(object) && type != typeof(Object) && type != typeof(Component); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly && type.Namespace != null && type.Namespace.StartsWith("UnityEngine");
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only public, non-readonly, non-[NonSerialized] script fields are copied
                    // here; Unity also copies private fields marked [SerializeField], which this
                    // stub leaves at the values the constructor gave.
                    if (!engineType && (!field.IsPublic || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))) continue;
                    if (CopyValue(field.GetValue(source), map, out object value)) field.SetValue(target, value);
                }
            }
        }

        // False when Unity would not carry the value over (delegates, dictionaries and other runtime collections).
        private static bool CopyValue(object value, Dictionary<object, object> map, out object copy)
        {
            copy = value;
            if (value == null || value is string || value.GetType().IsValueType) return true;
            if (value is Object unityObject)
            {
                if (map.TryGetValue(unityObject, out object mapped)) copy = mapped;
                return true;
            }
            if (value is Delegate) return false;
            if (map.TryGetValue(value, out object done)) { copy = done; return true; }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = result;
                for (int i = 0; i < array.Length; i++)
                {
                    if (CopyValue(array.GetValue(i), map, out object element)) result.SetValue(element, i);
                }
                copy = result;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var result = (IList)Activator.CreateInstance(type);
                map[value] = result;
                foreach (object item in (IList)value)
                {
                    result.Add(CopyValue(item, map, out object element) ? element : null);
                }
                copy = result;
                return true;
            }
            if (type.Assembly == typeof(object).Assembly) return false;
            // Any plain class is deep-copied here whether or not it is marked [Serializable];
            // Unity carries over only [Serializable] classes and leaves other such fields as the
            // clone's constructor set them.
            object data = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            map[value] = data;
            CopyFields(value, data, map);
            copy = data;
            return true;
        }
    }
}
