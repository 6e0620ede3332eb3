// The start: does Unity's part for the game's scripts on the stand-in engine (stubs/): builds each
// scene's objects as its scene file would, wires their fields, runs frames, and takes the player's
// actions as typed commands, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Every scene name here must be a case in Build or a key in Controllers. Any other name falls
    /// through to CrashTest, where the Controllers lookup throws KeyNotFoundException. Index 0 is
    /// the scene Launch loads first.
    /// </summary>
    public static readonly string[] Scenes = { "boot", "garage", "garage 1", "HeadOnWallCrashTest", "SideImpactCrashTest", "SideImpact2CarsCrashTest", "RampCrashTest" };
    static readonly Dictionary<string, Type> Controllers = new Dictionary<string, Type>
    {
        ["HeadOnWallCrashTest"] = typeof(HeadOnWallCrashTestGameController),
        ["SideImpactCrashTest"] = typeof(SideImpactGameController),
        ["SideImpact2CarsCrashTest"] = typeof(SideImpact2CarsGameController),
        ["RampCrashTest"] = typeof(RampCrashTestGameController),
    };
    /// <summary>
    /// Show prints only these keys, each as its stored string or "-" when unset. A key set with the
    /// pref command but missing here is still saved, just not shown.
    /// </summary>
    static readonly string[] SavedKeys = { "HeadOnCrashSpeed", "SideImpactSpeed", "SideImpact2CarsCrashSpeed", "RampImpactSpeed", "SessionLevelsCompleted", "rateUsPressed", "carName" };

    static void Main()
    {
        Launch();
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name + "; commands: load, speed, nos, press, enter, pref, wait, show");
        // The loop ends when ReadLine returns null at end of input, so a piped command file runs
        // to its end and exits.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Do(line);
        }
    }

    /// <summary>
    /// A player's launch: the build list and player settings, then scene 0, whose SceneLoader loads scene 1.
    /// What an earlier launch left (kept objects too) goes first, so each test starts fresh.
    /// </summary>
    public static void Launch()
    {
        // Passing true includes inactive objects, and Destroy ignores DontDestroyOnLoad, so
        // nothing from a previous Launch survives into the new one.
        foreach (GameObject g in UnityEngine.Object.FindObjectsOfType<GameObject>(true))
        {
            UnityEngine.Object.Destroy(g);
        }
        Time.timeScale = 1;
        SceneManager.buildScenes = Scenes;
        Application.companyName = "Crash Lab";
        Application.productName = "Driver's Crash Test";
        // Removing Build before adding it keeps one subscription across repeated Launch calls. A
        // second subscription would build every scene's objects twice.
        SceneManager.sceneLoaded -= Build;
        SceneManager.sceneLoaded += Build;
        SceneManager.LoadScene(0);
        Engine.Run(0.2f);
    }

    static void Build(Scene scene)
    {
        switch (scene.name)
        {
            case "boot":
                Add<SceneLoader>("SceneLoader");
                break;
            case "garage":
                Add<PaintModeButtons>("PaintTabs", Canvas());
                break;
            case "garage 1":
                // Add wires an unset cars array through Make, which always makes three items, so
                // the three names line up index for index. A longer array would throw
                // IndexOutOfRangeException on names[i].
                var finish = Add<finishCarContainer>("FinishCars");
                string[] names = { "Sedan", "Pickup", "Coupe" };
                for (int i = 0; i < finish.cars.Length; i++)
                {
                    finish.cars[i].name = names[i];
                    finish.cars[i].SetActive(false);
                }
                break;
            default:
                CrashTest(scene.name);
                break;
        }
    }

    static void CrashTest(string scene)
    {
        GameObject canvas = Canvas();
        // currCar is null on a fresh CarContainer, so Add wires it to a new empty GameObject named
        // "currCar" under the container, and the car controller goes onto that object.
        GameObject car = Add<CarContainer>("CarContainer").currCar;
        car.AddComponent<RCC_CarControllerV3>();
        // The set callback runs after AddComponent but before field wiring, so the Camera exists
        // before anything reads it.
        var rccCamera = Add<RCC_Camera>("RCC Camera", null, c => c.gameObject.AddComponent<Camera>());
        rccCamera.cameraMode = RCC_Camera.CameraMode.TOP;
        Component game = Add(Controllers[scene], "GameController", canvas);
        foreach (string panel in new[] { "InstructionsPanel", "dashboard", "controls", "pauseBtn", "rangeSlider", "rateUsPanel" })
        {
            // Field gives null when a controller type has no such public field, so ?. skips panels
            // that a controller lacks.
            Field(game, panel)?.SetActive(false);
        }
        // There is no null check here, so every controller type in Controllers must have a public
        // GameObject roundEndPanel, or this throws NullReferenceException.
        Field(game, "roundEndPanel").AddComponent<Animator>();
        GameObject rateUsPanel = Field(game, "rateUsPanel");
        rateUsPanel.AddComponent<rateUsButton>();
        rateUsPanel.AddComponent<rateUsCheck>();
        Add<GameEndPanel>("GameEndPanel", canvas);
        Add<FracturesClear>("Wall");
        // Add fills the NoSFill's RCCDI with a fresh RCC_DashboardInputs; this line then points
        // that component at the same car controller the car carries.
        Add<NoSFill>("NoSGauge", canvas).RCCDI.carController = car.GetComponent<RCC_CarControllerV3>();
        // Only the head-on wall test gets HeadOnWallPreImpactTrigger; the other three crash tests
        // share ImpactTrigger.
        Add(scene == "HeadOnWallCrashTest" ? typeof(HeadOnWallPreImpactTrigger) : typeof(ImpactTrigger), "ImpactTrigger", null);
        if (game is RampCrashTestGameController ramp)
        {
            // CamFol was wired as a child of the controller object. Clearing its parent makes it a
            // root object, so switching it off or on no longer depends on the controller's object.
            ramp.CamFol.transform.parent = null;
            ramp.CamFol.gameObject.AddComponent<Camera>();
            ramp.CamFol.gameObject.SetActive(false);
            Add<CamSlide>("SlideCamera", null, c => c.gameObject.AddComponent<Camera>());
            // cam is assigned in set before wiring, so Add leaves it alone instead of giving it a
            // fresh empty object.
            Add<rampTrigger>("RampTrigger", null, c => c.cam = rccCamera.GetComponent<Camera>());
        }
    }

    /// <summary>
    /// Each call makes a separate root object tagged "canvas", so a crash-test scene gets exactly
    /// one, created in CrashTest.
    /// </summary>
    static GameObject Canvas() => new GameObject("Canvas") { tag = "canvas" };

    /// <summary>
    /// GetField with no binding flags sees only public fields. A missing field, or one that is not
    /// a GameObject, yields null.
    /// </summary>
    static GameObject Field(Component c, string name) => c.GetType().GetField(name)?.GetValue(c) as GameObject;

    static T Add<T>(string name, GameObject parent = null, Action<T> set = null) where T : Component =>
        (T)Add(typeof(T), name, parent, c => set?.Invoke((T)c));

    /// <summary>
    /// An object with the component, whose public and [SerializeField] fields that set leaves empty are
    /// wired to fresh objects named after the field, under it.
    /// </summary>
    static Component Add(Type type, string name, GameObject parent, Action<Component> set = null)
    {
        var go = new GameObject(name);
        go.transform.parent = parent?.transform;
        Component component = go.AddComponent(type);
        set?.Invoke(component);
        foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // A field is filled only if it is still null after the component's initializers and
            // set. Value-type fields box to non-null and are never touched.
            if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(component) == null)
            {
                f.SetValue(component, Make(f.FieldType, f.Name, go));
            }
        }
        return component;
    }

    static object Make(Type type, string name, GameObject parent)
    {
        if (type.IsArray)
        {
            // Array fields always get three elements named after the field plus the index, e.g.
            // Stars0, Stars1, Stars2, each built by the same rules as a single field.
            var items = Array.CreateInstance(type.GetElementType(), 3);
            for (int i = 0; i < items.Length; i++)
            {
                items.SetValue(Make(type.GetElementType(), name + i, parent), i);
            }
            return items;
        }
        if (type == typeof(Sprite))
        {
            return new Sprite { name = name };
        }
        // Types other than GameObject, Component or Sprite, such as string or List, are left null.
        if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
        {
            return null;
        }
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        // A Transform field gets the new object's own transform rather than a second Transform
        // component.
        return type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : go.AddComponent(type);
    }

    /// <summary>
    /// Runs one typed command; a wrong one prints a line saying so.
    /// </summary>
    public static void Do(string line)
    {
        // Splitting into at most two parts keeps multi-word arguments whole. "pref carName Red
        // Car" gives "pref" and "carName Red Car", which the pref case splits again into "carName"
        // and "Red Car".
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        try
        {
            switch (words[0])
            {
                case "":
                    break;
                // The when guard lets an unknown scene name fall to the next case and print the
                // list instead of throwing.
                case "load" when Scenes.Contains(arg):
                    SceneLoader.Instance.LoadLevelByName(arg);
                    break;
                case "load":
                    Console.WriteLine("no scene named '" + arg + "'; scenes: " + string.Join(", ", Scenes));
                    break;
                case "speed":
                    // InvariantCulture makes "12.5" parse the same whatever the machine's locale,
                    // and a malformed number throws into the catch below.
                    Car().speed = float.Parse(arg, CultureInfo.InvariantCulture);
                    break;
                case "nos":
                    Car().NoS = float.Parse(arg, CultureInfo.InvariantCulture);
                    break;
                case "press":
                    Press(arg);
                    break;
                case "enter":
                    // The first active behaviour whose type name matches exactly is used, and
                    // OnTriggerEnter is sent without an argument to every behaviour on its object.
                    Find(b => b.GetType().Name == arg, "no active trigger carries " + arg)?.gameObject.SendMessage("OnTriggerEnter");
                    break;
                case "pref":
                    string[] pref = arg.Split(' ', 2);
                    // "pref key" with no value leaves pref one element long, so pref[1] throws
                    // IndexOutOfRangeException and the catch reports it.
                    PlayerPrefs.SetString(pref[0], pref[1]);
                    break;
                case "wait":
                    Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                    break;
                case "show":
                    Show();
                    break;
                default:
                    Console.WriteLine("unknown command '" + words[0] + "'");
                    break;
            }
        }
        catch (Exception e)
        {
            // Press calls methods through reflection, which wraps their exceptions in
            // TargetInvocationException, so the inner exception's message is the one printed.
            Console.WriteLine("cannot do '" + line.Trim() + "': " + (e.InnerException ?? e).Message);
        }
    }

    /// <summary>
    /// Only active objects are searched, so a car on a switched-off object counts as missing.
    /// </summary>
    static RCC_CarControllerV3 Car() => UnityEngine.Object.FindObjectOfType<RCC_CarControllerV3>() ?? throw new NullReferenceException("no car in this scene");

    static MonoBehaviour Find(Func<MonoBehaviour, bool> match, string missing)
    {
        // FindObjectsOfType without true skips inactive objects, so a button on a hidden panel
        // cannot be pressed or entered. Ties go to the object created first.
        MonoBehaviour found = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(match);
        if (!found)
        {
            Console.WriteLine(missing);
        }
        return found;
    }

    /// <summary>
    /// Presses the button that calls the public method on the active component that has it.
    /// </summary>
    static void Press(string method)
    {
        // DeclaredOnly with EmptyTypes matches only parameterless public methods declared on the
        // behaviour's own class, so inherited members such as StartCoroutine never count as
        // buttons.
        Func<MonoBehaviour, MethodInfo> button = b => b.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        MonoBehaviour target = Find(b => button(b) != null, "no active button calls " + method);
        if (target)
        {
            button(target).Invoke(target, null);
        }
    }

    static void Show()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name + ", time scale " + Time.timeScale);
        GameObject[] objects = UnityEngine.Object.FindObjectsOfType<GameObject>(true);
        // Roots are the objects with no parent. Print then recurses through children by scanning
        // the same array.
        foreach (GameObject root in objects.Where(g => !g.transform.parent))
        {
            Print(root, "  ", objects);
        }
        foreach (string key in SavedKeys)
        {
            Console.WriteLine("  saved " + key + " = " + PlayerPrefs.GetString(key, "-"));
        }
    }

    static void Print(GameObject g, string indent, GameObject[] objects)
    {
        // An inactive object is still listed when it carries a Camera, marked "(off)", so
        // switched-off cameras such as the ramp test's CamFol show up. Its children are visited
        // either way.
        if (g.activeInHierarchy || g.GetComponent<Camera>())
        {
            Console.WriteLine(indent + g.name + (g.activeInHierarchy ? "" : " (off)") + string.Concat(g.GetComponents<Component>().Select(Describe)));
        }
        foreach (GameObject child in objects.Where(o => o.transform.parent == g.transform))
        {
            Print(child, indent + "  ", objects);
        }
    }

    static string Describe(Component c) => c switch
    {
        Text t => " text \"" + t.text + "\"",
        Image i => (i.sprite ? " sprite " + i.sprite.name : "") + " fill " + i.fillAmount + " " + i.color,
        Camera cam => " camera far clip " + cam.farClipPlane,
        RCC_Camera rcc => " mode " + rcc.cameraMode,
        CameraFollow follow => " target " + (follow.target ? follow.target.gameObject.name : "none"),
        CamSlide slide => " at " + slide.transform.position,
        Animator animator => " triggers [" + string.Join(", ", animator.triggers) + "]",
        RCC_CarControllerV3 car => " speed " + car.speed + " NoS " + car.NoS + (car.canControl ? "" : " no control"),
        _ => "",
    };
}
