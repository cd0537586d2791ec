// Stand-in for the Unity engine: time, input, the console, saved preferences and scene management.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static double frameTime, fixedTime;
        static float frameDelta;
        static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Fixed at 0.02 and read-only here, unlike Unity, where fixedDeltaTime can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;

        // Inside a fixed step these read the fixed clock and the fixed step.
        public static float time => (float)(inFixedStep ? fixedTime : frameTime);
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;

        internal static void Reset()
        {
            frameTime = fixedTime = 0;
            frameDelta = 0;
            timeScale = 1f;
            inFixedStep = false;
        }

        internal static void BeginFrame()
        {
            // Every frame lasts exactly one sixtieth of a second times timeScale, unlike Unity,
            // where the frame delta follows the real time elapsed.
            frameDelta = timeScale / 60f;
            frameTime += frameDelta;
        }

        // As many fixed steps as the scaled clock needs.
        internal static bool NextFixedStep()
        {
            if (fixedTime + fixedDeltaTime > frameTime + 1e-6)
            {
                return false;
            }
            fixedTime += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() => inFixedStep = false;
    }

    public enum KeyCode
    {
        Escape = 27
    }

    // The host's part sets the devices' state; a press lasts one frame.
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// An axis that was never set reads as 0 in this stub, unlike Unity, which throws for an
        /// axis not defined in its input settings.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttons.Contains(button);

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void PressKey(KeyCode key) => keys.Add(key);
        public static void PressMouseButton(int button) => buttons.Add(button);

        internal static void EndFrame()
        {
            keys.Clear();
            buttons.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    // Kept in memory; Save writes them to a plain file beside the program, which the next run reads back.
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static readonly Dictionary<string, object> values = Load();

        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();

        public static void Save() =>
            File.WriteAllLines(file, values.Select(kv => kv.Value is float f
                ? $"float\t{kv.Key}\t{f.ToString("R", CultureInfo.InvariantCulture)}"
                : $"string\t{kv.Key}\t{kv.Value}"));

        static Dictionary<string, object> Load()
        {
            var loaded = new Dictionary<string, object>();
            if (File.Exists(file))
            {
                foreach (string[] parts in File.ReadAllLines(file).Select(l => l.Split('\t', 3)).Where(p => p.Length == 3))
                {
                    loaded[parts[1]] = parts[0] == "float" ? float.Parse(parts[2], CultureInfo.InvariantCulture) : parts[2];
                }
            }
            return loaded;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene, name = Engine.SceneName(Engine.activeScene) };

        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex, sceneBuildIndex.ToString());

        public static void LoadScene(string sceneName) => Engine.LoadScene(Engine.SceneIndex(sceneName), sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.LoadScene(Engine.SceneIndex(sceneName), sceneName);
    }

    public static class SceneUtility
    {
        // "" out of range.
        public static string GetScenePathByBuildIndex(int buildIndex) => Engine.ScenePath(buildIndex);
    }
}
