/*
 * Stand-in for the Unity engine's object model: objects with Unity's null rule, GameObjects with
 * their components, the MonoBehaviour lifecycle (Awake, Start, Update, OnDestroy), coroutines and
 * game time. No renderer and no physics. Engine.Frame is the one call that drives a frame; the
 * example and the tests make it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public class Object
    {
        internal bool _destroyed;
        internal bool _dontDestroyOnLoad;

        public Object()
        {
            Engine.Register(this);
        }

        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            Engine.QueueDestroy(obj, Time.time + t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is Component component)
            {
                target = component.gameObject;
            }
            target._dontDestroyOnLoad = true;
        }

        internal virtual void DestroyNow()
        {
            _destroyed = true;
            Engine.Unregister(this);
        }

        private static bool IsAlive(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj._destroyed;
        }

        public static implicit operator bool(Object obj)
        {
            return IsAlive(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            // A destroyed object compares equal to null, as in Unity.
            if (!IsAlive(a) || !IsAlive(b))
            {
                return !IsAlive(a) && !IsAlive(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !IsAlive(this);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // No Awake or OnEnable runs on the new instance, unlike Unity, which calls both when
            // it creates a ScriptableObject.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// One type only, while Unity's RequireComponent also takes two or three.
        /// </summary>
        public readonly Type RequiredType;

        public RequireComponent(Type requiredComponent)
        {
            RequiredType = requiredComponent;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            AttachTransform(new Transform());
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes: no OnEnable or OnDisable runs here, unlike Unity.
            _activeSelf = value;
        }

        public static GameObject Find(string name)
        {
            return Engine.Objects<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            // Every shape but the cube gets a CapsuleCollider and none gets a MeshFilter, unlike
            // Unity, which gives spheres a SphereCollider, planes and quads a MeshCollider and
            // each primitive a MeshFilter.
            if (type == PrimitiveType.Cube)
            {
                go.AddComponent<BoxCollider>();
            }
            else
            {
                go.AddComponent<CapsuleCollider>();
            }
            return go;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // A GameObject has one transform; asking for a RectTransform turns it into one.
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    RectTransform rect = new RectTransform();
                    rect.CopyFrom(transform);
                    _components.Remove(transform);
                    transform.DestroyNow();
                    AttachTransform(rect);
                }
                return transform;
            }
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(require.RequiredType) == null)
                {
                    AddComponent(require.RequiredType);
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                // Awake runs at once even on an inactive GameObject, unlike Unity, which holds it
                // back until the object first becomes active.
                behaviour.Invoke("Awake");
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c));
        }

        public T[] GetComponents<T>()
        {
            return _components.Where(c => !c._destroyed).OfType<T>().ToArray();
        }

        internal List<Component> Components => _components;

        private void AttachTransform(Transform t)
        {
            t.gameObject = this;
            _components.Insert(0, t);
            transform = t;
        }

        internal override void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }
            transform.SetParent(null, false);
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                transform.GetChild(i).gameObject.DestroyNow();
            }
            foreach (Component component in _components.ToArray())
            {
                component.DestroyNow();
            }
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal override void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }
            gameObject.Components.Remove(this);
            base.DestroyNow();
        }

    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            _coroutines.Add(coroutine);
            // Unity runs a coroutine up to its first yield at once.
            coroutine.Step();
            if (coroutine.Done)
            {
                _coroutines.Remove(coroutine);
            }
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            _coroutines.Clear();
        }

        internal void StepCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (_destroyed || !gameObject.activeInHierarchy)
                {
                    return;
                }
                if (coroutine.Ready())
                {
                    coroutine.Step();
                }
                if (coroutine.Done)
                {
                    _coroutines.Remove(coroutine);
                }
            }
        }

        internal void Invoke(string method)
        {
            Type type = GetType();
            if (!Methods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; t != null && info == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Methods[(type, method)] = info;
            }
            if (info == null)
            {
                return;
            }
            try
            {
                // The return value is dropped, so an IEnumerator Start does not run as a
                // coroutine, as it would in Unity.
                info.Invoke(this, null);
            }
            catch (TargetInvocationException ex)
            {
                // Unity logs an exception from a script and carries on with the frame.
                Console.Error.WriteLine(GetType().Name + "." + method + ": " + ex.InnerException);
            }
        }

        internal override void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }
            _coroutines.Clear();
            Invoke("OnDestroy");
            base.DestroyNow();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitFor;
        private float _resumeAt;
        private int _frame;

        internal Coroutine(IEnumerator routine)
        {
            _stack.Push(routine);
        }

        internal bool Done => _stack.Count == 0;

        internal bool Ready()
        {
            if (_frame == Time.frameCount)
            {
                return false;
            }
            switch (_waitFor)
            {
                case WaitForSeconds _:
                    return Time.time >= _resumeAt;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine other:
                    return other.Done;
                default:
                    return true;
            }
        }

        internal void Step()
        {
            _frame = Time.frameCount;
            _waitFor = null;
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitFor = current;
                if (current is WaitForSeconds wait)
                {
                    _resumeAt = Time.time + wait.Seconds;
                }
                return;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The stand-in's engine loop: it keeps every live object and runs one frame per Frame call.
    /// </summary>
    public static partial class Engine
    {
        private static readonly List<Object> Live = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> Doomed = new List<KeyValuePair<Object, float>>();

        internal static void Register(Object obj)
        {
            Live.Add(obj);
        }

        internal static void Unregister(Object obj)
        {
            Live.Remove(obj);
        }

        internal static void QueueDestroy(Object obj, float at)
        {
            Doomed.Add(new KeyValuePair<Object, float>(obj, at));
        }

        public static IEnumerable<T> Objects<T>() where T : Object
        {
            return Live.OfType<T>().Where(o => !o._destroyed).ToList();
        }

        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.realtimeSinceStartup += deltaTime;

            List<MonoBehaviour> behaviours = Objects<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(Runs))
            {
                if (!behaviour._started)
                {
                    behaviour._started = true;
                    behaviour.Invoke("Start");
                }
            }
            // Only Start, Update and coroutines run here; Unity also calls FixedUpdate and
            // LateUpdate.
            foreach (MonoBehaviour behaviour in behaviours.Where(Runs))
            {
                behaviour.Invoke("Update");
            }
            // Coroutines of a disabled behaviour or an inactive object just pause here and go on
            // later, since Runs skips them; in Unity, deactivating the object ends them and
            // disabling the behaviour leaves them running.
            foreach (MonoBehaviour behaviour in behaviours.Where(Runs))
            {
                behaviour.StepCoroutines();
            }
            foreach (KeyValuePair<Object, float> entry in Doomed.ToArray())
            {
                if (entry.Value <= Time.time)
                {
                    Doomed.Remove(entry);
                    entry.Key.DestroyNow();
                }
            }
        }

        private static bool Runs(MonoBehaviour behaviour)
        {
            return !behaviour._destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Destroys every object, scene or not, so a test starts from an empty engine. Time goes on.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects<GameObject>())
            {
                go.DestroyNow();
            }
            Doomed.Clear();
        }

        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in Objects<GameObject>())
            {
                if (!go._destroyed && go.transform.parent == null && !go._dontDestroyOnLoad)
                {
                    go.DestroyNow();
                }
            }
        }
    }
}
