// A plain stand-in for the Unity engine (not the engine): PlayerPrefs in a file, Application, Debug,
// SystemInfo, QualitySettings, Cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string File = "playerprefs.json";
        static Dictionary<string, JsonElement> prefs;

        static Dictionary<string, JsonElement> All()
        {
            if (prefs == null)
                prefs = System.IO.File.Exists(File)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File))
                    : new Dictionary<string, JsonElement>();
            return prefs;
        }
        internal static void Forget() => prefs = null;
        /// <summary>
        /// Each set writes the whole file at once, where Unity writes PlayerPrefs to disk only on
        /// Save or when the application quits.
        /// </summary>
        static void Set(string key, object value) { All()[key] = JsonSerializer.SerializeToElement(value); Save(); }

        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") =>
            All().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) =>
            All().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) =>
            All().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        public static void Save() => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(All()));
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, IPhonePlayer }

    public static class Application
    {
        static string data;
        /// <summary>The stand-in's own flag (not an engine API): set by Quit, read by the host.</summary>
        public static bool isQuitting { get; internal set; }
        public static void Quit() => isQuitting = true;
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// A folder named persistent under the current directory, created on first read, unlike
        /// Unity's per-user, per-application location.
        /// </summary>
        public static string persistentDataPath => data ??= Directory.CreateDirectory(Path.GetFullPath("persistent")).FullName;
    }

    // Log lines go to standard error: standard output shows the screen's text.
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public enum DeviceType { Handheld, Desktop }

    public static class SystemInfo
    {
        /// <summary>
        /// Always Desktop in this stub, unlike Unity, which reports the device actually running.
        /// </summary>
        public static DeviceType deviceType => DeviceType.Desktop;
    }

    public static class QualitySettings
    {
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        // Nothing is drawn here: the level changes nothing.
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; }
    }
}
