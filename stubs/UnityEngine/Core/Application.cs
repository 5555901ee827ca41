// Stand-in for Unity's UnityEngine.Application (engine stand-in).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;

        // A standalone player on the machine it runs on.
        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static string version => "1.0";

        // A folder under the temp directory (FrameDriver.PersistentDataPath changes it).
        public static string persistentDataPath
        {
            get
            {
                string path = FrameDriver.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // The content folder (src/Content) stands in for the build's streaming assets.
        public static string streamingAssetsPath => FrameDriver.ContentRoot;

        // Sets FrameDriver.QuitRequested; the start program stops when it sees it.
        public static void Quit()
        {
            Debug.Log("Application.Quit()");
            FrameDriver.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            targetFrameRate = -1;
        }
    }
}
