// Stand-in for UnityEngine's static services: Time, Input, Cursor, Debug, Screen, PlayerPrefs
// (kept in a file), Resources, Application and the script attributes. The host sets the input
// and the settings through StandIn.Engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time => (float)Engine.ScaledTime;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        internal static int frameCount;
    }

    /// <summary>
    /// The members are numbered 0 to 7 here, unlike Unity, where each key has its own fixed code
    /// (Escape is 27, A is 97), so casts between KeyCode and int give different keys.
    /// </summary>
    public enum KeyCode
    {
        A,
        D,
        E,
        Q,
        S,
        W,
        LeftShift,
        Escape
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static bool mouseHeld;
        internal static bool mouseDown;
        internal static bool mouseUp;
        internal static float mouseX;
        internal static float mouseY;
        internal static float scroll;

        public static bool anyKeyDown => down.Count > 0 || mouseDown;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always give false, unlike Unity, which
        /// reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;

        /// <summary>
        /// The legacy axes, unsmoothed: the mouse's movement this frame, the wheel, and A/D, W/S.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return mouseX;
                case "Mouse Y": return mouseY;
                case "Mouse ScrollWheel": return scroll;
                case "Horizontal": return (GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.S) ? 1f : 0f);
                default: throw new ArgumentException("Input Axis " + axisName + " is not set up.");
            }
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print("Log: " + message);
        public static void LogWarning(object message) => Engine.Print("Warning: " + message);
        public static void LogError(object message) => Engine.Print("Error: " + message);
        public static void LogError(object message, Object context) => Engine.Print("Error: " + message + " (" + context?.name + ")");
    }

    public enum FullScreenMode
    {
        FullScreenWindow
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        internal static Resolution current;

        /// <summary>
        /// The display's native size, a setting of the stand-in.
        /// </summary>
        public static Resolution currentResolution => Engine.NativeResolution;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            current = new Resolution { width = width, height = height };
            Engine.Print($"Resolution: {width}x{height} {fullscreenMode}");
        }
    }

    /// <summary>
    /// Values live in memory; Save writes them to the file that Engine.PlayerPrefsPath names, and
    /// the engine's start reads it back.
    /// </summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal static void Load()
        {
            values.Clear();
            if (!File.Exists(Engine.PlayerPrefsPath)) return;
            foreach (string line in File.ReadAllLines(Engine.PlayerPrefsPath))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static float GetFloat(string key, float defaultValue)
        {
            return values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }

        public static void SetFloat(string key, float value) => values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void SetInt(string key, int value) => values[key] = value.ToString(CultureInfo.InvariantCulture);

        public static void Save()
        {
            var lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values) lines.Add(pair.Key + "\t" + pair.Value);
            File.WriteAllLines(Engine.PlayerPrefsPath, lines);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// No prefab is shipped, so nothing is ever found.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public static class Application
    {
        public static void Quit()
        {
            Engine.Print("Application.Quit");
            Engine.QuitRequested = true;
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped; in Unity they also only shape the Inspector slider and never
        /// clamp the field at run time.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute()
        {
        }

        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public class InspectorNameAttribute : Attribute
    {
        public InspectorNameAttribute(string displayName)
        {
        }
    }

    public class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr)
        {
        }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type requiredType;

        public RequireComponent(Type requiredComponent)
        {
            requiredType = requiredComponent;
        }
    }

    /// <summary>
    /// Lower orders get their messages first; the default is 0.
    /// </summary>
    public class DefaultExecutionOrder : Attribute
    {
        internal readonly int order;

        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }
    }

    public enum RuntimeInitializeLoadType
    {
        BeforeSceneLoad
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }
}
