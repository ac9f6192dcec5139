// Stand-in for the Unity engine, which is not here: the scene of GameObjects and components, their
// messages, coroutines and destroys, run in fixed frames by Engine where the editor would press Play.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Plays the scene: Clear empties it, Run steps it for the given seconds in frames of Time.deltaTime.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();
        internal static int frame;
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(Object target, float at)> destroys = new List<(Object, float)>();

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public float at;
            public bool done;
        }

        public static void Clear()
        {
            foreach (var gameObject in Objects.ToArray())
                Remove(gameObject);
            routines.Clear();
            destroys.Clear();
            Physics.contacts.Clear();
            frame = 0;
        }

        public static void Run(float seconds)
        {
            for (int frames = (int)Math.Round(seconds / Time.deltaTime); frames > 0; frames--)
                Step();
        }

        static void Step()
        {
            foreach (var behaviour in Live<Behaviour>().Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
                if (behaviour.enabled)
                    Call(behaviour, "OnEnable");
            }
            foreach (var behaviour in Live<Behaviour>().Where(b => b.awoken && !b.started && b.enabled))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            // FixedUpdate runs exactly once a frame here, just before physics. Unity instead runs
            // it on its own fixed timestep, zero or more times a frame.
            foreach (var behaviour in Live<Behaviour>().Where(b => b.started && b.enabled))
                Call(behaviour, "FixedUpdate");
            Physics.Simulate();
            foreach (var behaviour in Live<Behaviour>().Where(b => b.started && b.enabled))
                Call(behaviour, "Update");
            foreach (var routine in routines.ToArray())
                if (!routine.done && Due(routine.at))
                    Resume(routine);
            routines.RemoveAll(r => r.done);
            foreach (var destroy in destroys.ToArray())
                if (Due(destroy.at))
                    Remove(destroy.target);
            destroys.RemoveAll(d => Due(d.at));
            frame++;
        }

        static bool Due(float at) => at <= Time.time + Time.deltaTime / 2;

        internal static IEnumerable<T> Live<T>() where T : Component =>
            Objects.ToArray().SelectMany(g => g.components.ToArray()).OfType<T>().Where(c => !c.destroyed && c.gameObject.activeInHierarchy);

        internal static void Call(Component component, string message, params object[] args)
        {
            var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var started = new Routine { owner = owner, routine = routine };
            routines.Add(started);
            Resume(started);
        }

        internal static void StopRoutines(Func<Routine, bool> match)
        {
            foreach (var routine in routines.Where(match))
                routine.done = true;
        }

        static void Resume(Routine r)
        {
            if (!r.owner || !r.owner.gameObject.activeInHierarchy || !r.routine.MoveNext() || r.done)
                r.done = true;
            else
                r.at = Time.time + (r.routine.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime);
        }

        internal static void Destroy(Object target, float t) => destroys.Add((target, Time.time + t));

        static void Remove(Object target)
        {
            target.destroyed = true;
            if (target is Component component)
                component.gameObject.components.Remove(component);
            if (target is GameObject gameObject)
            {
                Objects.Remove(gameObject);
                gameObject.components.ForEach(c => c.destroyed = true);
                foreach (var child in Objects.Where(g => g.transform.parent == gameObject.transform).ToList())
                    Remove(child);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Always 0.02 s in this stub. In Unity, deltaTime is the measured length of each frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time => Engine.frame * deltaTime;
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>False for a missing or destroyed object.</summary>
        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);

        /// <summary>
        /// Accepts only GameObjects and throws a cast error for anything else. Unity also clones a
        /// component's whole object and returns the copied component.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            ((GameObject)original).Clone(position, rotation);
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag in this stub. Unity also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Awake waits for the next Step here. Unity calls Awake inside AddComponent when the
        /// object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// The options argument is ignored, so a missing receiver raises no error here. Unity logs
        /// one under RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (activeInHierarchy)
                foreach (var component in components.ToArray())
                    Engine.Call(component, methodName, value);
        }

        /// <summary>
        /// Copies the components with their field values; references to the original's own parts point at the copy's.
        /// </summary>
        internal GameObject Clone(Vector3 position, Quaternion rotation)
        {
            var clone = new GameObject(name + "(Clone)") { tag = tag };
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            var copies = new Dictionary<object, object> { [this] = clone, [transform] = clone.transform };
            var originals = components.Where(c => !(c is Transform)).ToList();
            foreach (var original in originals)
            {
                var copy = (Component)Activator.CreateInstance(original.GetType());
                copy.gameObject = clone;
                clone.components.Add(copy);
                copies[original] = copy;
            }
            foreach (var original in originals)
                for (var type = original.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(original);
                        field.SetValue(copies[original], value != null && copies.TryGetValue(value, out var copy) ? copy : value);
                    }
            return clone;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so setting it never calls OnEnable or OnDisable, as Unity's enabled
        /// property does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);

        public void StopCoroutine(IEnumerator routine) => Engine.StopRoutines(r => r.routine == routine);

        public void StopCoroutine(string methodName) =>
            Engine.StopRoutines(r => r.owner == this && r.routine.GetType().Name.StartsWith("<" + methodName + ">"));

        public static void print(object message) => Console.WriteLine(message);
    }

    public class Transform : Component
    {
        Transform parentTransform;
        Vector3 localPosition;
        Quaternion localRotation = Quaternion.identity;

        /// <summary>Setting the parent keeps the world position and rotation.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var worldPosition = position;
                var worldRotation = rotation;
                parentTransform = value;
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }

        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public void Translate(Vector3 translation) => position += rotation * translation;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class HideInInspectorAttribute : Attribute { }

    public static class Debug
    {
        /// <summary>A line for the editor's view; there is no renderer here.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
