// Stand-in for the Unity engine, a host engine that is not rebuilt: Unity's names, only the members
// the game's scripts call, and a frame loop (Engine) for the host in example/ to run scenes under .NET.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class SerializeField : Attribute { }

    public class Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            all.Where(g => includeInactive || g.activeInHierarchy)
               .SelectMany(g => new Object[] { g }.Concat(g.components)).OfType<T>().ToArray();

        public static void DontDestroyOnLoad(GameObject target) => target.kept = true;

        /// <summary>Destroys the object and everything under it at once.</summary>
        public static void Destroy(GameObject obj)
        {
            // Unity defers Destroy to the end of the frame and calls OnDisable and OnDestroy. This
            // stub removes the objects at once and calls neither, so later lookups in the same
            // frame already miss them.
            foreach (GameObject g in all.Where(g => g.IsUnder(obj)).ToArray())
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
                all.Remove(g);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public string tag = "Untagged";
        public Transform transform;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        internal GameObject root => transform.parent ? transform.parent.gameObject.root : this;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            all.Add(this);
        }

        internal bool IsUnder(GameObject ancestor) => this == ancestor || transform.parent && transform.parent.gameObject.IsUnder(ancestor);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Refresh();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            Engine.Refresh();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>Calls the named message on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            // Unity's SendMessage logs an error by default when no behaviour has the method. Here
            // a missing method is skipped silently.
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                Engine.Call(behaviour, methodName);
            }
        }

        /// <summary>
        /// Unity throws for a tag not defined in the project. Here any string is accepted, and an
        /// unknown tag gives an empty array.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledNow;

        /// <summary>Runs the routine up to its first yield, then each frame while its object is active.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unity refuses to start a coroutine on an inactive object and logs an error. This
            // stub runs the first step regardless, and the frame loop then drops the coroutine
            // while its object stays inactive.
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (Engine.Step(coroutine))
            {
                Engine.coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
    }

    public class YieldInstruction
    {
        public virtual bool keepWaiting => false;
    }

    public class WaitForSeconds : YieldInstruction
    {
        readonly double end;
        public WaitForSeconds(float seconds) { end = Time.now + seconds; }
        public override bool keepWaiting => Time.now < end - 1e-6;
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        readonly double end;
        public WaitForSecondsRealtime(float time) { end = Time.unscaledNow + time; }
        public override bool keepWaiting => Time.unscaledNow < end - 1e-6;
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress;
        public bool isDone;
        public override bool keepWaiting => !isDone;
    }

    /// <summary>
    /// The stand-in's own entry for the host: runs frames and makes the message calls Unity makes.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool building;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs frames of the given step for the given seconds of unscaled time.</summary>
        public static void Run(float seconds, float step = 0.02f)
        {
            for (int i = (int)Math.Round(seconds / step); i > 0; i--)
            {
                Frame(step);
            }
        }

        public static void Frame(float step)
        {
            Time.deltaTime = step * Time.timeScale;
            Time.now += Time.deltaTime;
            Time.unscaledNow += step;
            SceneManager.Progress();
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            Array.ForEach(Object.FindObjectsOfType<MonoBehaviour>(), b => Call(b, "Update"));
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.owner || !coroutine.owner.gameObject.activeInHierarchy
                    || !(coroutine.routine.Current is YieldInstruction wait && wait.keepWaiting) && !Step(coroutine))
                {
                    coroutines.Remove(coroutine);
                }
            }
            Array.ForEach(Object.FindObjectsOfType<MonoBehaviour>(), b => Call(b, "LateUpdate"));
        }

        /// <summary>Awake (once) and OnEnable for behaviours that have become active, as Unity does on activation.</summary>
        internal static void Refresh()
        {
            if (building)
            {
                return;
            }
            foreach (GameObject g in Object.all.ToArray())
            {
                foreach (MonoBehaviour behaviour in g.GetComponents<MonoBehaviour>())
                {
                    bool on = g && g.activeInHierarchy;
                    if (on == behaviour.enabledNow)
                    {
                        continue;
                    }
                    behaviour.enabledNow = on;
                    // Unity calls OnDisable when a behaviour stops being active. This stub only
                    // records the change and calls nothing.
                    if (!on)
                    {
                        continue;
                    }
                    if (!behaviour.awoken)
                    {
                        behaviour.awoken = true;
                        Call(behaviour, "Awake");
                    }
                    // Awake may have switched the object off again.
                    if (behaviour.enabledNow)
                    {
                        Call(behaviour, "OnEnable");
                    }
                }
            }
        }

        internal static bool Step(Coroutine coroutine)
        {
            try
            {
                return coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return false;
            }
        }

        internal static void Call(MonoBehaviour behaviour, string name)
        {
            var key = (behaviour.GetType(), name);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                methods[key] = method = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            }
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    public static class Time
    {
        internal static double now, unscaledNow;
        public static float timeScale = 1;
        public static float deltaTime;
    }

    /// <summary>Saved between runs in the file at path (setting PLAYERPREFS_FILE, else the temp folder).</summary>
    public static class PlayerPrefs
    {
        public static string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(Path.GetTempPath(), "crashtest-playerprefs.txt");
        static Dictionary<string, string> prefs;

        static Dictionary<string, string> Prefs => prefs ??= File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static float GetFloat(string key, float defaultValue = 0) =>
            Prefs.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        /// <summary>
        /// Unity stores a type with each key and returns the default when the key is read as
        /// another type. Here every value is text, so a value set with SetString reads back through
        /// GetInt or GetFloat whenever it parses.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) =>
            Prefs.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetFloat(string key, float value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));

        public static void SetInt(string key, int value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            File.WriteAllLines(path, Prefs.Select(p => p.Key + "\t" + p.Value));
        }

        public static void DeleteAll()
        {
            prefs = new Dictionary<string, string>();
            File.Delete(path);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
        public override string ToString() => FormattableString.Invariant($"({x:F1}, {y:F1}, {z:F1})");
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color green => new Color(0, 1, 0);
        public override string ToString() => FormattableString.Invariant($"RGBA({r}, {g}, {b}, {a})");
    }

    public class Sprite : Object { }

    public class Camera : Behaviour
    {
        public float farClipPlane = 1000;
    }

    public class Animator : Behaviour
    {
        /// <summary>The triggers set so far, in order.</summary>
        public readonly List<string> triggers = new List<string>();
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>Player settings set by the host; no browser here, so OpenURL prints the address.</summary>
    public static class Application
    {
        public static string companyName = "DefaultCompany";
        public static string productName = "";
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        float fill = 1;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp(value, 0, 1); }
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>No analytics service here: each event prints one line.</summary>
    public static class Analytics
    {
        public static void CustomEvent(string customEventName) => Console.WriteLine("Analytics: " + customEventName);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    public static class SceneManager
    {
        /// <summary>The build list of scene names, set by the host.</summary>
        public static string[] buildScenes = new string[0];
        /// <summary>Raised when a scene becomes active, so the host can build its objects.</summary>
        public static event Action<Scene> sceneLoaded;
        static Scene active;
        static readonly List<(AsyncOperation operation, int index)> loading = new List<(AsyncOperation, int)>();

        public static Scene GetActiveScene() => active;

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(Array.IndexOf(buildScenes, sceneName));

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildScenes.Length)
            {
                Debug.Log("Scene " + sceneBuildIndex + " is not in the build list");
                return null;
            }
            var operation = new AsyncOperation();
            loading.Add((operation, sceneBuildIndex));
            return operation;
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad, then builds and wakes the scene.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            // Unity's LoadScene completes in the next frame. This stub destroys the old objects
            // and builds the new scene at once, inside the call.
            foreach (GameObject g in Object.all.Where(g => !g.root.kept).ToArray())
            {
                Object.Destroy(g);
            }
            active = new Scene { name = buildScenes[sceneBuildIndex], buildIndex = sceneBuildIndex };
            Engine.building = true;
            try
            {
                sceneLoaded?.Invoke(active);
            }
            finally
            {
                Engine.building = false;
            }
            Engine.Refresh();
        }

        /// <summary>Each frame a load's progress rises by 0.3 up to 0.9; the frame after, it is done.</summary>
        internal static void Progress()
        {
            foreach (var load in loading.ToArray())
            {
                if (load.operation.progress < 0.9f)
                {
                    load.operation.progress = Math.Min(load.operation.progress + 0.3f, 0.9f);
                    continue;
                }
                loading.Remove(load);
                LoadScene(load.index);
                load.operation.isDone = true;
            }
        }
    }
}
