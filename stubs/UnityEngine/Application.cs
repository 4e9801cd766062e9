// Stands in for UnityEngine.Application: scene loading (handed to the scene builders registered with
// EngineLoop.RegisterScene), the platform the player reports, and the log callback.
using System.Globalization;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback s_logCallback;

        public static int targetFrameRate { get; set; } = -1;

        public static string loadedLevelName { get; private set; } = "";

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get
            {
                return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
                    : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>The language of the user's culture; English when it names none of the game's.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "fr": return SystemLanguage.French;
                    case "it": return SystemLanguage.Italian;
                    case "de": return SystemLanguage.German;
                    case "es": return SystemLanguage.Spanish;
                    case "zh": return SystemLanguage.Chinese;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    default: return SystemLanguage.English;
                }
            }
        }

        /// <summary>Loads the scene at the end of this frame: destroys every object not kept by DontDestroyOnLoad, builds the scene, sends OnLevelWasLoaded.</summary>
        public static void LoadLevel(string name)
        {
            EngineLoop.LoadLevel(name);
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return EngineLoop.LoadLevel(levelName);
        }

        public static void RegisterLogCallback(LogCallback handler)
        {
            s_logCallback = handler;
        }

        internal static void SetLoadedLevel(string name)
        {
            loadedLevelName = name;
        }

        internal static void Reset()
        {
            s_logCallback = null;
            targetFrameRate = -1;
            SetLoadedLevel("");
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        LinuxPlayer,
    }

    public enum SystemLanguage
    {
        Chinese,
        English,
        French,
        German,
        Italian,
        Japanese,
        Korean,
        Spanish,
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }
}
