// Stand-in for the Unity engine: Application, Screen, SystemInfo and RuntimePlatform (settable by the host).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = DefaultPlatform();

        public static bool isEditor { get; set; }

        /// <summary>
        /// Always true here, whatever isEditor says, unlike Unity, which gives false in edit mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        /// <summary>
        /// Points under the user's home folder rather than Unity's per-product folder, and the host
        /// may reassign it.
        /// </summary>
        static string s_persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".picturebook");

        // Like Unity's, the folder exists when the game asks for it.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(s_persistentDataPath); return s_persistentDataPath; }
            set { s_persistentDataPath = value; }
        }

        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static int loadedLevel { get; internal set; }

        public static string loadedLevelName { get; internal set; } = "";

        public static void LoadLevel(int index) { Engine.RequestLoad(index, null); }

        public static void LoadLevel(string name) { Engine.RequestLoad(-1, name); }

        /// <summary>
        /// Only recorded in Engine.OpenedUrls; no browser opens.
        /// </summary>
        public static void OpenURL(string url) { Engine.OpenedUrls.Add(url); }

        public static void Quit() { Engine.QuitRequested = true; }

        static RuntimePlatform DefaultPlatform()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        }

        internal static void Reset()
        {
            platform = DefaultPlatform();
            isEditor = false;
            loadedLevel = 0;
            loadedLevelName = "";
            Screen.width = 1024;
            Screen.height = 768;
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Screen
    {
        public static int width { get; set; } = 1024;

        public static int height { get; set; } = 768;
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get; } = RuntimeInformation.OSDescription;

        public static string deviceModel { get; } = Environment.MachineName;
    }
}
