// Stands in for UnityEngine.Debug: log lines go to the console (and to Application's log callback,
// from the main thread). Deliberately no UnityEngine.Logger: the game's ClientSDK.Utils.Logger is used beside it.
using System;
using System.Threading;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>True: the stand-in runs as a development build, which keeps the game's logging on.</summary>
        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, Convert.ToString(message));
        }

        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Convert.ToString(message));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Convert.ToString(message));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        private static void Write(LogType type, string message, string stackTrace = null)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            var callback = Application.s_logCallback;
            var main = EngineLoop.MainThread;
            if (callback != null && (main == null || main == Thread.CurrentThread))
            {
                callback(message, stackTrace ?? Environment.StackTrace, type);
            }
        }
    }
}
