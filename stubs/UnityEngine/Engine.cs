// Stand-in for the Unity engine's player: the frame loop, the player's input typed as commands on standard
// input, `screen` (what a player would see), scenes, resources and the application.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>The host's side of the stand-in: the example registers the scenes and prefabs and runs the loop.</summary>
    public static class Engine
    {
        public static readonly Dictionary<string, Action> scenes = new();
        public static readonly Dictionary<string, Func<GameObject>> prefabs = new();
        internal static readonly List<GameObject> roots = new();
        internal static readonly HashSet<GameObject> destroying = new();
        internal static string sceneToLoad;
        internal static bool quitting;
        static readonly BlockingCollection<string> commands = new();
        static readonly Loop loop = new();
        static GameObject hovered;
        static int waiting;
        static bool showScreen;

        internal static IEnumerable<GameObject> All() => roots.ToList().SelectMany(Tree);
        static IEnumerable<GameObject> Tree(GameObject g) => g.transform.children.ToList().SelectMany(t => Tree(t.gameObject)).Prepend(g);
        internal static void Print(Exception e) => Console.WriteLine(e);
        static bool Alive(MonoBehaviour b) => !b.destroyed && b.gameObject.activeInHierarchy;

        public static void Run(string firstScene)
        {
            SynchronizationContext.SetSynchronizationContext(loop);
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Add(line); commands.Add("quit"); }) { IsBackground = true }.Start();
            sceneToLoad = firstScene;
            EndFrame();
            var clock = Stopwatch.StartNew();
            while (!quitting)
            {
                var now = (float)clock.Elapsed.TotalSeconds;
                Time.deltaTime = now - Time.time;
                Time.time = now;
                var behaviours = All().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
                Input.Clear();
                if (waiting > 0) waiting--;
                else if (commands.TryTake(out var command)) Command(command);
                loop.Run();
                foreach (var b in behaviours.Where(b => !b.started && Alive(b))) { b.started = true; b.Call("Start"); }
                foreach (var b in behaviours.Where(b => b.started && Alive(b))) b.Call("Update");
                foreach (var b in behaviours.Where(Alive)) b.StepCoroutines();
                EndFrame();
                Thread.Sleep(Math.Max(0, 16 - (int)((clock.Elapsed.TotalSeconds - now) * 1000)));
            }
            destroying.UnionWith(roots);
            EndFrame();
        }

        static void EndFrame()
        {
            while (destroying.Count > 0)
            {
                var list = destroying.ToList();
                destroying.Clear();
                list.ForEach(Kill);
            }
            if (showScreen) Screen();
            if (sceneToLoad == null) return;
            var scene = sceneToLoad;
            sceneToLoad = null;
            roots.Where(g => !g.kept).ToList().ForEach(Kill);
            scenes[scene]();
        }

        static void Kill(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var o in Tree(g).ToList())
            {
                foreach (var c in o.components)
                {
                    if (c is MonoBehaviour { awoken: true } b) b.Call("OnDestroy");
                    c.destroyed = true;
                }
                o.destroyed = true;
            }
            if (g.transform.parent is null) roots.Remove(g); else g.transform.parent.children.Remove(g.transform);
        }

        static void Command(string line)
        {
            var verb = line.Split(' ')[0];
            var arg = line[verb.Length..].Trim();
            var eq = Math.Max(0, arg.IndexOf('='));
            try
            {
                switch (verb)
                {
                    case "key": Input.keys.Add(Enum.Parse<KeyCode>(arg)); break;
                    case "type": Input.inputString = arg; break;
                    case "axis": Input.SetAxis(arg[..eq], float.Parse(arg[(eq + 1)..], CultureInfo.InvariantCulture)); break;
                    case "click": Click(Find(arg)); break;
                    case "hover": Hover(Find(arg)); break;
                    case "set": Find(arg[..eq]).GetComponent<InputField>().text = arg[(eq + 1)..]; break;
                    case "wait": waiting = int.Parse(arg); break;
                    case "screen": showScreen = true; break;
                    case "quit": quitting = true; break;
                    default: Console.WriteLine("unknown command: " + line); break;
                }
            }
            catch (Exception e) { Print(e); }
        }

        static GameObject Find(string name) => GameObject.Find(name) ?? throw new ArgumentException("no active object " + name);

        /// <summary>
        /// Only these handlers and components react to a click; Unity's event system would route
        /// the click by raycast.
        /// </summary>
        static void Click(GameObject g)
        {
            foreach (var h in g.components.OfType<IPointerDownHandler>().ToList()) h.OnPointerDown(new PointerEventData());
            if (g.GetComponent<Button>() is { interactable: true } button) button.onClick.Invoke();
            // A click only switches a toggle on, whereas Unity flips it, so clicking a toggle that
            // is already on changes nothing here.
            if (g.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = true;
        }

        static void Hover(GameObject g)
        {
            if (hovered != null) foreach (var h in hovered.components.OfType<IPointerExitHandler>().ToList()) h.OnPointerExit(new PointerEventData());
            hovered = g;
            foreach (var h in g.components.OfType<IPointerEnterHandler>().ToList()) h.OnPointerEnter(new PointerEventData());
        }

        /// <summary>What the frame shows, printed at its end, before a scene that it loads.</summary>
        static void Screen()
        {
            showScreen = false;
            foreach (var g in roots.ToList()) Show(g, "");
            Console.WriteLine($"cursor visible={Cursor.visible} lockState={Cursor.lockState}");
        }

        static void Show(GameObject g, string indent)
        {
            if (!g.activeSelf) return;
            Console.WriteLine(indent + g.name + string.Concat(g.components.Select(c => c.Describe()).Where(d => d != null).Select(d => " [" + d + "]")));
            foreach (var t in g.transform.children.ToList()) Show(t.gameObject, indent + "  ");
        }

        /// <summary>Runs `await` continuations and `async void` methods in the frame loop.</summary>
        class Loop : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            internal void Run()
            {
                for (var n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--)
                {
                    try { work.Item1(work.Item2); }
                    catch (Exception e) { Print(e); }
                }
            }
        }
    }

    /// <summary>
    /// Only these keys exist, so key with any other name fails in Enum.Parse and the error is
    /// printed. Their numeric values are not Unity's; Backspace is 0 here and 8 in Unity.
    /// </summary>
    public enum KeyCode { Backspace, Return, Escape, C, KeypadEnter, RightArrow, LeftArrow, F2, LeftControl }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new();
        static readonly Dictionary<string, float> axes = new();
        static readonly HashSet<string> released = new();
        public static string inputString { get; internal set; } = "";
        public static bool anyKeyDown => keys.Count > 0 || inputString != "";
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static float GetAxis(string name) => axes.GetValueOrDefault(name);
        /// <summary>
        /// GetButton is true while the axis of that name is non-zero, where Unity reads the button
        /// bound in the input manager.
        /// </summary>
        public static bool GetButton(string name) => GetAxis(name) != 0;
        /// <summary>
        /// A button is released only in the frame in which an axis command sets its value from
        /// non-zero to zero.
        /// </summary>
        public static bool GetButtonUp(string name) => released.Contains(name);

        internal static void Clear()
        {
            keys.Clear();
            released.Clear();
            inputString = "";
        }

        internal static void SetAxis(string name, float value)
        {
            if (value == 0 && GetAxis(name) != 0) released.Add(name);
            axes[name] = value;
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
        Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        /// <summary>Unity's player settings: set once, by the example.</summary>
        public static string version { get; set; }
        public static SystemLanguage systemLanguage =>
            Enum.TryParse<SystemLanguage>(new CultureInfo(CultureInfo.CurrentCulture.TwoLetterISOLanguageName).EnglishName, out var l) ? l : SystemLanguage.Unknown;
        public static void Quit() => Engine.quitting = true;
        /// <summary>
        /// OpenURL only prints the address, where Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>
    /// A path with neither a registered prefab nor a .json file throws FileNotFoundException here,
    /// where Unity's Resources.Load returns null.
    /// </summary>
    public static class Resources
    {
        /// <summary>A prefab that the example registered, else a file under the build's Resources folder.</summary>
        public static Object Load(string path) => Engine.prefabs.TryGetValue(path, out var build)
            ? new GameObject(path, build)
            : new TextAsset { name = path, text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json")) };

        public static T Load<T>(string path) where T : Object => (T)Load(path);
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame: every root object not kept is destroyed and the scene's builder runs.</summary>
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;
    }
}
