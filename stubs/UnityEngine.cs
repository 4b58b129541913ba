// Stand-in for the Unity engine (UnityEngine): a plain scene of objects and components, a fixed-step
// game clock and the calls the game makes. Nothing is rendered. What a scene would hold is made when it
// is first looked up (GameObject.Find, Transform.Find, GetComponent of an engine component).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = source.Copy(parent);
            copy.name = source.name + "(Clone)";
            if (original is GameObject)
            {
                return (T)(Object)copy;
            }
            return (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Instantiate(original, parent);
            Transform t = (copy as GameObject)?.transform ?? ((Component)(Object)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        public static void Destroy(Object obj)
        {
            Player.destroyQueue.Add(obj);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform as its transform, where Unity gives a plain new
            // GameObject a Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Player.roots.Add(this);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            active = value;
            // Awake runs for behaviours that have just become active, but no OnEnable or OnDisable
            // is called, unlike Unity, which sends them when an object turns active or inactive in
            // the hierarchy.
            foreach (MonoBehaviour b in Player.behaviours.Where(b => Player.started && !b.awoken && b.gameObject.activeInHierarchy).ToList())
            {
                b.RunAwake();
            }
        }

        /// <summary>
        /// Only root objects are searched, and when no active root has the name a new root is made
        /// and returned; Unity searches active objects at any depth and returns null.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Player.roots.FirstOrDefault(g => g.name == name && g.activeSelf) ?? new GameObject(name);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Player.behaviours.Add(behaviour);
                if (Player.started && activeInHierarchy)
                {
                    behaviour.RunAwake();
                }
            }
            return component;
        }

        /// <summary>
        /// A missing engine component (a component type of this assembly that is neither a script
        /// nor abstract) is added and returned, where Unity's GetComponent returns null.
        /// </summary>
        public T GetComponent<T>()
        {
            object found = components.OfType<T>().FirstOrDefault();
            if (found == null && Player.IsEngineComponent(typeof(T)))
            {
                found = AddComponent(typeof(T));
            }
            return (T)found;
        }

        /// <summary>The component of that type, if the object has one; never makes it.</summary>
        public bool TryGetComponent<T>(out T component)
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name);
            copy.active = active;
            Transform from = transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.localEulerAngles = from.localEulerAngles;
            ((RectTransform)to).sizeDelta = ((RectTransform)from).sizeDelta;
            to.SetParent(parent, false);
            // Scripts are not copied, unlike Unity's Instantiate, which clones every component of
            // the object and its children, scripts included.
            foreach (Component c in components.Where(c => !(c is Transform) && !(c is MonoBehaviour)))
            {
                copy.components.Add(c.CloneTo(copy));
            }
            foreach (Transform child in from.children)
            {
                child.gameObject.Copy(to);
            }
            return copy;
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.MarkDestroyed();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        /// <summary>
        /// Searches this object first, then its children including inactive ones, where Unity by
        /// default skips inactive children; with no match it falls back to GetComponent, which can
        /// add an engine component.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            foreach (GameObject g in transform.Descendants(true))
            {
                T found = g.components.OfType<T>().FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
            }
            return GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return transform.Descendants(false).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !(t is null); t = t.parent)
            {
                T found = t.gameObject.components.OfType<T>().FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        internal virtual Component CloneTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it calls no OnEnable or OnDisable as Unity's enabled
        /// property does; here a disabled behaviour only skips Start and Update.
        /// </summary>
        public bool enabled = true;
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 euler;

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }

        public Vector3 position
        {
            // Adds the parent's position to the local one and ignores the parent's rotation and
            // scale, which Unity applies.
            get { return parentTransform is null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform is null ? value : value - parentTransform.position; }
        }

        public Vector3 localEulerAngles
        {
            get { return new Vector3(Wrap(euler.x), Wrap(euler.y), Wrap(euler.z)); }
            set { euler = value; }
        }

        public Quaternion rotation
        {
            // Rotations combine by adding Euler angles, which matches Unity only for turns about
            // one shared axis.
            get { return Quaternion.Euler(parentTransform is null ? localEulerAngles : parentTransform.rotation.eulerAngles + localEulerAngles); }
            set { localEulerAngles = parentTransform is null ? value.eulerAngles : value.eulerAngles - parentTransform.rotation.eulerAngles; }
        }

        static float Wrap(float angle)
        {
            angle %= 360f;
            return angle < 0 ? angle + 360f : angle;
        }

        public Transform GetChild(int index) { return children[index]; }

        /// <summary>
        /// A missing name makes a new child, so this never returns null, where Unity's
        /// Transform.Find returns null.
        /// </summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.children.FirstOrDefault(c => c.name == part);
                if (next is null)
                {
                    next = new GameObject(part).transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            return t;
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (parentTransform is null)
            {
                Player.roots.Remove(gameObject);
            }
            else
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = newParent;
            if (newParent is null)
            {
                Player.roots.Add(gameObject);
            }
            else
            {
                newParent.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = world;
            }
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Min(index, list.Count), this);
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            yield return gameObject;
            foreach (Transform child in children.ToList())
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    foreach (GameObject g in child.Descendants(includeInactive))
                    {
                        yield return g;
                    }
                }
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, startCalled;

        internal void RunAwake()
        {
            awoken = true;
            Call("Awake");
        }

        internal object Call(string method, params object[] args)
        {
            MethodInfo info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, args.Select(a => a.GetType()).ToArray(), null);
            try
            {
                return info?.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Player.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            Coroutine coroutine = StartCoroutine((IEnumerator)Call(methodName));
            coroutine.name = methodName;
            return coroutine;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Player.coroutines.Where(c => c.owner == this && c.name == methodName))
            {
                c.done = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Player.coroutines.Where(c => c.owner == this))
            {
                c.done = true;
            }
        }

        public void Invoke(string methodName, float time)
        {
            Player.invokes.Add((this, methodName, Time.time + time));
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        internal bool done;
        object wait;
        float resumeAt;
        int stepFrame;

        internal bool Ready()
        {
            if (done || Time.frameCount <= stepFrame)
            {
                return false;
            }
            // A yielded WWW blocks the whole program here until the request ends, while Unity
            // keeps running frames during the download.
            if (wait is WWW www)
            {
                www.Wait();
            }
            return Time.time >= resumeAt - 0.0001f;
        }

        internal void Step()
        {
            stepFrame = Time.frameCount;
            bool more = false;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            if (!more)
            {
                done = true;
                return;
            }
            wait = routine.Current;
            // WaitForSecondsRealtime counts on the game clock, not wall time; any other yielded
            // value, a Coroutine included, resumes on the next frame, where Unity waits for a
            // yielded coroutine to finish.
            resumeAt = wait is WaitForSeconds w ? Time.time + w.seconds : wait is WaitForSecondsRealtime r ? Time.time + r.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime
    {
        internal float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    /// <summary>The host's side of the engine: starts the scene, runs the frames, feeds input, pauses and quits.</summary>
    public static class Player
    {
        public const float FrameTime = 1f / 30;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool started;

        public static IEnumerable<GameObject> Roots { get { return roots.ToList(); } }

        internal static bool IsEngineComponent(Type type)
        {
            return type.Assembly == typeof(Component).Assembly && typeof(Component).IsAssignableFrom(type)
                && !typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract;
        }

        static List<MonoBehaviour> Live()
        {
            return behaviours.Where(b => !b.destroyed && b.gameObject.activeInHierarchy).ToList();
        }

        /// <summary>Clears the scene, the clock and the input (PlayerPrefs stay).</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots)
            {
                root.MarkDestroyed();
            }
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            started = false;
            Time.time = 0;
            Time.frameCount = 0;
            Input.Clear();
        }

        /// <summary>Starts the scene: Awake on every active behaviour, after the host has set the inspector fields.</summary>
        public static void StartScene()
        {
            started = true;
            foreach (MonoBehaviour b in Live())
            {
                b.RunAwake();
            }
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.time += FrameTime;
            foreach (MonoBehaviour b in Live().Where(b => b.enabled))
            {
                if (!b.startCalled)
                {
                    b.startCalled = true;
                    b.Call("Start");
                }
            }
            foreach (MonoBehaviour b in Live().Where(b => b.enabled))
            {
                b.Call("Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                }
                else if (c.Ready())
                {
                    c.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var invoke in invokes.Where(i => Time.time >= i.at - 0.0001f).ToList())
            {
                invokes.Remove(invoke);
                if (!invoke.owner.destroyed)
                {
                    invoke.owner.Call(invoke.method);
                }
            }
            foreach (Object obj in destroyQueue.ToList())
            {
                GameObject go = obj as GameObject;
                if (go is null)
                {
                    var component = (Component)obj;
                    component.gameObject.components.Remove(component);
                    component.destroyed = true;
                    continue;
                }
                if (go.transform.parent is null)
                {
                    roots.Remove(go);
                }
                else
                {
                    go.transform.parent.children.Remove(go.transform);
                }
                go.MarkDestroyed();
            }
            destroyQueue.Clear();
            behaviours.RemoveAll(b => b.destroyed);
            Input.Clear();
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameTime); i > 0; i--)
            {
                Frame();
            }
        }

        public static void PressKey(KeyCode key)
        {
            Input.keys.Add(key);
            Frame();
        }

        /// <summary>A swipe over a scroll view: the button goes down, the content moves by dx, the button comes up.</summary>
        public static void Drag(UI.ScrollRect scroll, float dx)
        {
            Input.mouseDown = true;
            Frame();
            Input.mousePosition += new Vector3(dx, 0);
            scroll.onValueChanged.Invoke(new Vector2(scroll.horizontalNormalizedPosition, 0));
            Input.mouseUp = true;
            Frame();
        }

        public static void Pause()
        {
            foreach (MonoBehaviour b in Live())
            {
                b.Call("OnApplicationPause", true);
            }
            PlayerPrefs.Save();
        }

        public static void Resume()
        {
            foreach (MonoBehaviour b in Live())
            {
                b.Call("OnApplicationPause", false);
            }
        }

        public static void Quit()
        {
            foreach (MonoBehaviour b in Live())
            {
                b.Call("OnApplicationQuit");
            }
            PlayerPrefs.Save();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Always one fixed step, however long the host takes; Unity's deltaTime is the measured
        /// length of the last frame.
        /// </summary>
        public static float deltaTime { get { return Player.FrameTime; } }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        /// <summary>Names the file the prefs are kept in and reads what it holds.</summary>
        public static void Load(string path)
        {
            file = path;
            values.Clear();
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string[] p in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length == 3))
            {
                values[p[1]] = p[0] == "i" ? int.Parse(p[2]) : p[0] == "f" ? float.Parse(p[2], CultureInfo.InvariantCulture) : (object)p[2];
            }
        }

        public static void Save()
        {
            if (file != null)
            {
                File.WriteAllLines(file, values.Select(v => (v.Value is int ? "i" : v.Value is float ? "f" : "s") + "\t" + v.Key + "\t"
                    + Convert.ToString(v.Value, CultureInfo.InvariantCulture)));
            }
        }

        public static void DeleteAll() { values.Clear(); }

        static T Get<T>(string key, T defaultValue)
        {
            return values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }
    }

    /// <summary>
    /// Only these seven keys exist, so any other key name fails to parse; Unity's KeyCode has many
    /// more.
    /// </summary>
    public enum KeyCode { Alpha1, Alpha2, Alpha3, M, N, R, S }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static bool mouseDown, mouseUp;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

        internal static void Clear()
        {
            keys.Clear();
            mouseDown = mouseUp = false;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size, where Unity reports the device's screen.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
    }

    public enum RuntimePlatform { Android }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static void OpenURL(string url) { Console.WriteLine("[Application] OpenURL " + url); }
        /// <summary>
        /// Only prints and the program goes on, where Unity's Application.Quit ends the player.
        /// </summary>
        public static void Quit() { Console.WriteLine("[Application] Quit"); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("[Error] " + message); }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) { random = new System.Random(seed); }
        public static int Range(int min, int max) { return random.Next(min, max); }
        /// <summary>
        /// Never returns max exactly, since NextDouble stays below 1, while Unity's float Range
        /// includes max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0, 0); } }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0) { }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return a + (b - a) * t;
        }

    }

    /// <summary>A rotation, kept as its Euler angles (the game turns things about z only).</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(Vector3 euler) { return new Quaternion { eulerAngles = euler }; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public static class Resources
    {
        /// <summary>A font that ships with the engine, by its file name.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Each call makes a new Font named after the path, whatever T is asked for, where
            // Unity returns its one built-in asset.
            return (T)(Object)new Font(path);
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Pause, because no clip ever ends here, unlike Unity,
            // where it turns false when the clip finishes.
            isPlaying = true;
            Console.WriteLine("[Audio] play " + clip?.name);
        }

        public void Pause()
        {
            isPlaying = false;
            Console.WriteLine("[Audio] pause " + clip?.name);
        }

        public void PlayOneShot(AudioClip sound) { Console.WriteLine("[Audio] play " + sound.name); }
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>
        /// Interpolates in straight lines between keys, where Unity follows each key's tangents, so
        /// values between keys can differ; before the first key or after the last, the curve holds
        /// that key's value.
        /// </summary>
        public float Evaluate(float time)
        {
            Keyframe prev = keys[0];
            foreach (Keyframe k in keys)
            {
                if (time <= k.time)
                {
                    return k.time <= prev.time ? k.value : prev.value + (k.value - prev.value) * (time - prev.time) / (k.time - prev.time);
                }
                prev = k;
            }
            return prev.value;
        }
    }

    public class LineRenderer : Behaviour
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount { get { return positions.Length; } set { Array.Resize(ref positions, value); } }

        public void SetPositions(Vector3[] points) { Array.Copy(points, positions, Math.Min(points.Length, positions.Length)); }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    public class HideInInspector : Attribute { }

    public class CreateAssetMenu : Attribute { }

    /// <summary>An HTTP GET with the given headers; the proxy comes from the http_proxy setting.</summary>
    public class WWW
    {
        readonly Task<string> request;

        /// <summary>
        /// postData is ignored and a GET is always sent, where Unity's WWW sends a POST when
        /// postData is given.
        /// </summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            request = Task.Run(async () =>
            {
                var handler = new HttpClientHandler();
                if (!string.IsNullOrEmpty(proxy))
                {
                    handler.Proxy = new WebProxy(proxy);
                }
                using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) })
                {
                    var message = new HttpRequestMessage(HttpMethod.Get, url);
                    foreach (var header in headers)
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    HttpResponseMessage response = await client.SendAsync(message);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            });
        }

        public bool isDone { get { return request.IsCompleted; } }
        public string error { get { return request.IsFaulted ? request.Exception.GetBaseException().Message : null; } }
        public string text { get { return request.IsCompletedSuccessfully ? request.Result : ""; } }

        internal void Wait()
        {
            ((IAsyncResult)request).AsyncWaitHandle.WaitOne();
        }
    }

    /// <summary>The Android bridge: prints each call; answers from the .NET object it wraps, if any.</summary>
    public class AndroidJavaObject
    {
        internal readonly string className;
        readonly object wrapped;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        internal AndroidJavaObject(object wrapped)
        {
            className = wrapped.GetType().Name;
            this.wrapped = wrapped;
        }

        public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }

        public T Call<T>(string methodName, params object[] args)
        {
            Console.WriteLine("[Android] " + className + "." + methodName);
            // An object made from a class name wraps nothing, so each call only prints and returns
            // default, where Unity would run the Java method.
            return wrapped == null ? default : (T)wrapped.GetType().GetMethod(methodName).Invoke(wrapped, args);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Console.WriteLine("[Android] " + className + "." + methodName);
            // Only an AndroidJavaObject result is answered, with a new object of this class name;
            // any other type gives default, where Unity returns what the Java method returns.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className) : default;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Named by the game's usings only.</summary>
    public static class SceneManager { }
}
