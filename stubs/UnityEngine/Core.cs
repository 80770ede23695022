// Stand-in for the Unity engine's core: objects and components, the MonoBehaviour life cycle
// and coroutines as Unity runs them, and the engine services the scripts call. Player is the
// stand-in's own entry: the host runs frames and quits through it. As the stand-in for the screen,
// what a UI element shows, and a humanoid bone's rotation, is printed when it changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>As in Unity, a destroyed object equals null.</summary>
        public static bool operator ==(Object x, Object y) => ReferenceEquals(x, null) || x.destroyed ? ReferenceEquals(y, null) || y.destroyed : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        /// <summary>
        /// Equals compares references only in this stub, so a destroyed object does not equal null
        /// through Equals; Unity's Equals follows the same destroyed-equals-null rule as ==.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            // Destroying a component removes its whole game object here, and at once; Unity
            // removes only that component, and only after the current frame's update loop.
            var gameObject = obj as GameObject ?? (obj as Component)?.gameObject;
            gameObject?.Destroy();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal float wait;
        internal int startFrame;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs the routine to its first yield now, then once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { routine = routine, startFrame = Player.frameCount };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => coroutines.Remove(routine);

        public void StopCoroutine(IEnumerator routine) => coroutines.RemoveAll(c => c.routine == routine);

        public void StopAllCoroutines() => coroutines.Clear();

        internal void Step(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
                coroutines.Remove(coroutine);
            else if (coroutine.routine.Current is WaitForSeconds wait)
                coroutine.wait = wait.seconds;
        }

        internal void StepCoroutines()
        {
            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutine.startFrame == Player.frameCount || !coroutines.Contains(coroutine))
                    continue;
                coroutine.wait -= Time.deltaTime;
                if (coroutine.wait <= 0)
                    Step(coroutine);
            }
        }

        internal void Send(string message)
        {
            for (var type = GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try { method.Invoke(this, null); }
                    catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
                    return;
                }
            }
        }

        internal bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Player.behaviours.Add(behaviour);
                if (activeInHierarchy)
                    Player.Activate(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Deactivating disables the behaviours below and stops their coroutines.</summary>
        public void SetActive(bool value)
        {
            if (_active == value)
                return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            var below = parentActive ? Below().Where(b => b.gameObject.activeInHierarchy).ToList() : null;
            _active = value;
            if (!parentActive)
                return;
            Player.Show(this, value ? "shown" : "hidden");
            if (value)
                foreach (var behaviour in Below().Where(b => b.gameObject.activeInHierarchy))
                    Player.Activate(behaviour);
            else
                foreach (var behaviour in below)
                    Player.Deactivate(behaviour);
        }

        internal IEnumerable<MonoBehaviour> Below()
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
                yield return behaviour;
            foreach (var child in transform.children.ToList())
                foreach (var behaviour in child.gameObject.Below())
                    yield return behaviour;
        }

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal void Destroy()
        {
            foreach (var behaviour in Below().ToList())
            {
                if (behaviour.isActiveAndEnabled)
                    Player.Deactivate(behaviour);
                behaviour.Send("OnDestroy");
                Player.behaviours.Remove(behaviour);
            }
            foreach (var child in transform.children.ToList())
                child.gameObject.Destroy();
            transform.parent = null;
            all.Remove(this);
            destroyed = true;
            foreach (var component in components)
                component.destroyed = true;
        }

        internal string path => transform.parent == null ? name : transform.parent.gameObject.path + "/" + name;
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        private Quaternion _localRotation = Quaternion.identity;
        internal bool printsRotation;
        private string _printed;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }

        public void SetParent(Transform parent) => this.parent = parent;

        /// <summary>
        /// Direct children only, by exact name; Unity's Transform.Find also takes a path such as
        /// "a/b".
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public Vector3 localPosition { get; set; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set { _localRotation = value; PrintRotation(); }
        }

        public Quaternion rotation
        {
            get => parent == null ? _localRotation : parent.rotation * _localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(Vector3 translation) => position = position + rotation * translation;

        private void PrintRotation()
        {
            if (!printsRotation)
                return;
            var e = rotation.eulerAngles;
            string text = string.Format("rotation ({0}, {1}, {2})", Whole(e.x), Whole(e.y), Whole(e.z));
            if (text != _printed)
                Player.Show(gameObject, text);
            _printed = text;
        }

        private static int Whole(float degrees) => (int)Math.Round(degrees) % 360;
    }

    /// <summary>The stand-in's frame loop, run by the host.</summary>
    public static class Player
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static int frameCount;

        internal static void Activate(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviour.Send("Awake");
            }
            if (behaviour.isActiveAndEnabled)
                behaviour.Send("OnEnable");
        }

        internal static void Deactivate(MonoBehaviour behaviour)
        {
            behaviour.StopAllCoroutines();
            if (behaviour.enabled)
                behaviour.Send("OnDisable");
        }

        internal static void Show(GameObject gameObject, string what)
        {
            Console.WriteLine(gameObject.path + ": " + what);
        }

        /// <summary>One frame: Start where due, Update, coroutines, OnGUI.</summary>
        public static void Frame(float deltaTime)
        {
            // FixedUpdate and LateUpdate are never sent in this stub, unlike Unity.
            frameCount++;
            Time.deltaTime = deltaTime;
            var live = behaviours.ToList();
            foreach (var behaviour in live.Where(b => b.isActiveAndEnabled && !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in live.Where(b => b.isActiveAndEnabled && b.started))
                behaviour.Send("Update");
            foreach (var behaviour in live.Where(b => b.isActiveAndEnabled))
                behaviour.StepCoroutines();
            foreach (var behaviour in live.Where(b => b.isActiveAndEnabled))
                behaviour.Send("OnGUI");
            Input.EndFrame();
        }

        /// <summary>Quits as Unity does: OnApplicationQuit, then every object is destroyed.</summary>
        public static void Quit()
        {
            foreach (var behaviour in behaviours.ToList())
                behaviour.Send("OnApplicationQuit");
            foreach (var gameObject in GameObject.all.Where(g => g.transform.parent == null).ToList())
                gameObject.Destroy();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    /// <summary>Mouse state that the host sets.</summary>
    public static class Input
    {
        private static readonly bool[] held = new bool[3];
        private static readonly bool[] down = new bool[3];
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        public static void SetMouseButton(int button, bool pressed)
        {
            down[button] = pressed && !held[button];
            held[button] = pressed;
        }

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        /// <summary>
        /// An axis that was never set gives 0 here; Unity throws an ArgumentException for an axis
        /// that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        internal static void EndFrame() => Array.Clear(down, 0, down.Length);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>The running program's folder.</summary>
        public static string dataPath => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        /// <summary>
        /// In this stub, a folder under the program's own folder, created on each read; Unity gives
        /// a per-user folder that depends on the platform.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = dataPath + "/PersistentData";
                Directory.CreateDirectory(path);
                return path;
            }
        }

        internal static void Log(string condition, LogType type)
        {
            Console.WriteLine("[" + type + "] " + condition);
            logMessageReceived?.Invoke(condition, "", type);
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        /// <summary>
        /// Kept in memory only, so values are lost when the program ends; Unity saves them between
        /// runs.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => ints[key] = value;
    }

    public class Logger
    {
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();
        public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Application.Log(message?.ToString(), LogType.Warning);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Application.Log(message?.ToString(), LogType.Error);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : PropertyAttribute
    {
        /// <summary>
        /// The header text is dropped; Unity keeps it in the attribute's header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();
        public Camera() { cameras.Add(this); }
        /// <summary>
        /// The first camera made that is not destroyed; Unity's Camera.main is the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => cameras.FirstOrDefault(c => c != null);
        public float fieldOfView { get; set; } = 60f;
    }

    public enum HumanBodyBones
    {
        /// <summary>
        /// Only fourteen bones, in this order. Unity's enum also has legs, fingers and more,
        /// numbered differently, so the numeric values do not match.
        /// </summary>
        Hips, Spine, Chest, UpperChest, Neck, Head,
        LeftShoulder, LeftUpperArm, LeftLowerArm, LeftHand,
        RightShoulder, RightUpperArm, RightLowerArm, RightHand,
    }

    public struct AnimatorStateInfo
    {
        public float speed { get; internal set; }
    }

    /// <summary>Hands out a humanoid's bones; each prints its rotation when it changes.</summary>
    public class Animator : Behaviour
    {
        private Dictionary<HumanBodyBones, Transform> _bones;
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            // Every bone exists here, made on the first call; Unity returns null for a bone the
            // humanoid lacks, or when the Animator is not humanoid.
            if (_bones == null)
            {
                _bones = new Dictionary<HumanBodyBones, Transform>();
                foreach (HumanBodyBones bone in Enum.GetValues(typeof(HumanBodyBones)))
                {
                    var boneObject = new GameObject(bone.ToString());
                    boneObject.transform.printsRotation = true;
                    _bones[bone] = boneObject.transform;
                }
                foreach (var bone in _bones.Keys)
                    _bones[bone].parent = ParentOf(bone) is HumanBodyBones p ? _bones[p] : transform;
            }
            return _bones[humanBoneId];
        }

        private static HumanBodyBones? ParentOf(HumanBodyBones bone)
        {
            switch (bone)
            {
                case HumanBodyBones.Hips: return null;
                case HumanBodyBones.Neck: case HumanBodyBones.LeftShoulder: case HumanBodyBones.RightShoulder: return HumanBodyBones.UpperChest;
                default: return bone - 1;
            }
        }

        public void SetBool(string name, bool value) => _bools[name] = value;

        /// <summary>
        /// Always speed 1, whatever the layer; Unity reports the state actually playing.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { speed = 1f };
    }
}
