// Stand-in for the Unity engine (UnityEngine.dll): only the members that the project's scripts
// call, and PlayerLoop, the part of the player that a host drives: it wakes, starts and updates
// the scripts, runs their coroutines and invokes, and tells them when the application quits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        /// <summary>
        /// SetActive only flips this flag, while Unity also sends OnEnable or OnDisable to the
        /// object's scripts.
        /// </summary>
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                // Awake is sent at once, even on an inactive object, whereas Unity waits until the
                // object becomes active.
                PlayerLoop.Add(behaviour);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string name { get { return gameObject.name; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        /// <summary>
        /// The value is stored and returned as set, so -30 stays -30, whereas Unity derives the
        /// angles from the rotation and reports them from 0 to 360, giving 330.
        /// </summary>
        public Vector3 localEulerAngles { get; set; }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // Internal in the engine too; the Inspector (and TransformProperty) read them by reflection.
        int rotationOrder { get { return 4; } }

        Vector3 GetLocalEulerAngles(int order)
        {
            return localEulerAngles;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.Start(new Coroutine { routine = routine });
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.stopped = true;
        }

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, -1);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoop.invokes.Add(new PlayerLoop.Invocation { target = this, method = methodName, time = PlayerLoop.time + time, repeatRate = repeatRate });
        }

        public void CancelInvoke(string methodName)
        {
            PlayerLoop.invokes.RemoveAll(i => i.target == this && i.method == methodName);
        }
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal float wakeTime;
        internal bool stopped;
    }

    /// <summary>
    /// The player's frame loop. Each Tick is one frame of 1/60 s of game time: Start for the
    /// scripts that have not started, Update, then the invokes and coroutines that are due.
    /// Scripts on inactive objects are not started or updated. A host calls Tick and keeps the
    /// pace; Quit sends OnApplicationQuit and clears the scene.
    /// </summary>
    public static class PlayerLoop
    {
        internal class Invocation
        {
            internal MonoBehaviour target;
            internal string method;
            internal float time;
            internal float repeatRate;
        }

        public const float FrameTime = 1f / 60;
        public static float time { get; private set; }
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();

        internal static void Add(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            Send(behaviour, "Awake");
        }

        public static void Tick()
        {
            var active = behaviours.Where(b => b.gameObject.activeInHierarchy).ToList();
            foreach (var behaviour in active.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in active)
            {
                Send(behaviour, "Update");
            }
            foreach (var invocation in invokes.ToList())
            {
                if (invocation.time > time || !invokes.Contains(invocation))
                {
                    continue;
                }
                if (invocation.repeatRate < 0)
                {
                    invokes.Remove(invocation);
                }
                else
                {
                    invocation.time += invocation.repeatRate;
                }
                Send(invocation.target, invocation.method);
            }
            foreach (var coroutine in coroutines.ToList())
            {
                if (coroutine.wakeTime <= time || coroutine.stopped)
                {
                    Step(coroutine);
                }
            }
            time += FrameTime;
            Input.keysDown.Clear();
        }

        public static void Quit()
        {
            foreach (var behaviour in behaviours)
            {
                Send(behaviour, "OnApplicationQuit");
            }
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
        }

        /// <summary>
        /// A started coroutine runs at once to its first yield.
        /// </summary>
        internal static Coroutine Start(Coroutine coroutine)
        {
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Runs a coroutine to its next yield. One stopped from inside itself still runs to there.
        /// </summary>
        static void Step(Coroutine coroutine)
        {
            bool running = false;
            try
            {
                running = !coroutine.stopped && coroutine.routine.MoveNext() && !coroutine.stopped;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            if (running)
            {
                coroutine.wakeTime = time + ((coroutine.routine.Current as WaitForSeconds)?.seconds ?? 0);
            }
            else
            {
                coroutines.Remove(coroutine);
            }
        }

        /// <summary>
        /// Calls a script's message method by name, as the engine does; an exception is logged
        /// and the frame goes on.
        /// </summary>
        static void Send(MonoBehaviour behaviour, string method)
        {
            try
            {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only H is defined here, so Enum.Parse of any other key name throws, unlike Unity's full
        /// KeyCode.
        /// </summary>
        H = 104,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>
        /// For the host: the key goes down in the next frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here, whereas Unity draws it above the field in the
        /// Inspector.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    public class HideInInspector : Attribute
    {
    }
}
