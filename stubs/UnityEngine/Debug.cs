// Stand-in for Unity's engine core: Debug (every line goes to Host.log and standard output).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Write("", message, null); }
        /// <summary>
        /// The context argument is ignored in this stub, unlike Unity, which uses it to select the
        /// related object in the Console.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message, null); }
        public static void LogWarning(object message) { Write("Warning: ", message, null); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message, null); }
        public static void LogError(object message) { Write("Error: ", message, null); }
        public static void LogError(object message, Object context) { Write("Error: ", message, null); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        public static void LogException(Exception exception, Object context)
        {
            Write("Exception: ", exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { LogError(string.Format(format, args)); }

        static void Write(string prefix, object message, string trace)
        {
            var line = prefix + (message == null ? "Null" : message.ToString());
            lock (Host.log) Host.log.Add(line);
            Console.WriteLine(trace == null ? line : line + Environment.NewLine + trace);
        }
    }
}
