// Stand-in for Unity's UnityEngine.Debug: logs to the console (warnings and errors to stderr);
// Break pauses the stand-in's engine loop.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public class Debug
    {
        private static void Write(LogType type, string message, Object context)
        {
            var line = message;
            // Unity prints the message without the context's name, but this stub appends it.
            if ((object)context != null) line += $" (context: {context.name})";
            if (type == LogType.Log) Console.Out.WriteLine(line);
            else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + line);
            // Log listeners always get an empty stack trace here, whereas Unity passes one.
            Application.RaiseLogMessage(message, string.Empty, type);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", null);
        public static void Log(object message, Object context) => Write(LogType.Log, message?.ToString() ?? "Null", context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message?.ToString() ?? "Null", context);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message?.ToString() ?? "Null", context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString() ?? "Null", null);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception?.ToString() ?? "Null", context);

        /// <summary>Pauses the stand-in's engine loop after the current frame.</summary>
        public static void Break() => StandIn.Engine.Pause();
    }
}
