// Stand-in for UnityEngine (engine core): Debug logging to the console (with a level prefix) and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LogType also has Assert = 1; this enum leaves it out.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly object ConsoleLock = new object();

        public static void Log(object message)
        {
            Write(LogType.Log, ToText(message), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, ToText(message), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, ToText(message), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "");
        }

        private static string ToText(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static void Write(LogType type, string condition, string stackTrace)
        {
            lock (ConsoleLock)
            {
                // Writes to standard output with a bracketed type prefix, where Unity writes to
                // its player log.
                Console.WriteLine("[" + type + "] " + condition);
                if (type == LogType.Exception)
                {
                    Console.WriteLine(stackTrace);
                }
            }
            Application.RaiseLogMessage(condition, stackTrace, type);
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            return Environment.StackTrace;
        }
    }
}
