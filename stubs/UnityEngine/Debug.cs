// Stand-in for UnityEngine.Debug: the engine's log, written to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Host.LastException = exception; Console.Error.WriteLine("Exception: " + exception); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        /// <summary>
        /// The context object is ignored here, whereas Unity links the logged message to it.
        /// </summary>
        public static void LogErrorFormat(Object context, string format, params object[] args) { LogError(string.Format(format, args)); }
    }
}
