// Part of the stand-in for the Unity engine: the application (paths, platform, levels, quitting).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        private static string dataPathValue;
        private static string persistentDataPathValue;
        internal static bool quitRequested;
        internal static bool quitCancelled;
        internal static string pendingLevel;

        // Stand-in only: the host's scene builder, called by LoadLevel (at the end of the frame,
        // after the old scene's objects are destroyed) with the level's name.
        public static Action<string> SceneLoader;

        // The game's Assets folder (Resources live under it). Stand-in: the host may set it; by default
        // the GAME_ASSETS environment variable, or the src/Assets found above the current or program folder.
        public static string dataPath
        {
            get { return dataPathValue ?? (dataPathValue = FindDataPath()); }
            set { dataPathValue = value; }
        }

        // Where profiles and saves go. Stand-in: the host may set it; by default the GAME_DATA_DIR
        // environment variable, or a folder under the temporary directory.
        public static string persistentDataPath
        {
            get
            {
                if (persistentDataPathValue == null)
                {
                    string fromEnvironment = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    persistentDataPathValue = !string.IsNullOrEmpty(fromEnvironment)
                        ? fromEnvironment : Path.Combine(Path.GetTempPath(), "unity-standin-persistent-data");
                }
                Directory.CreateDirectory(persistentDataPathValue);
                return persistentDataPathValue;
            }
            set { persistentDataPathValue = value; }
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        // Deferred to the end of the frame: the scene is cleared, then SceneLoader builds the level.
        public static void LoadLevel(string name) { pendingLevel = name; }

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        // Deferred to the end of the frame: OnApplicationQuit is sent, and a script may cancel.
        public static void Quit() { quitRequested = true; }

        public static void CancelQuit() { quitCancelled = true; }

        private static string FindDataPath()
        {
            string fromEnvironment = Environment.GetEnvironmentVariable("GAME_ASSETS");
            if (!string.IsNullOrEmpty(fromEnvironment)) return Path.GetFullPath(fromEnvironment);
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets")))
                        return Path.Combine(dir.FullName, "src", "Assets");
            return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        }
    }
}
