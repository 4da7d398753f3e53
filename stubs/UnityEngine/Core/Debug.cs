// Stand-in for the engine's Debug, Logger/ILogger/ILogHandler and StackTraceUtility: log lines go to standard output.
using System;

namespace UnityEngine
{
    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    // The player's own handler: writes the line to standard output and tells Application.logMessageReceived.
    internal sealed class DebugLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Write(logType, message, "");
        }

        public void LogException(Exception exception, Object context)
        {
            string message = exception.GetType().Name + ": " + exception.Message;
            Write(LogType.Exception, message, ScriptFrames(exception.StackTrace));
        }

        // The script's frames only: the reflection frames of the stand-in's dispatch are left out.
        private static string ScriptFrames(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace))
            {
                return "";
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (string line in stackTrace.Split('\n'))
            {
                string l = line.TrimEnd('\r');
                if (l.Contains("System.Reflection.") || l.Contains("System.RuntimeMethodHandle"))
                {
                    continue;
                }
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(l);
            }
            return sb.ToString();
        }

        internal static void Write(LogType logType, string message, string stackTrace)
        {
            string prefix;
            switch (logType)
            {
                case LogType.Warning: prefix = "[Warning] "; break;
                case LogType.Error: prefix = "[Error] "; break;
                case LogType.Assert: prefix = "[Assert] "; break;
                case LogType.Exception: prefix = "[Exception] "; break;
                default: prefix = ""; break;
            }
            Console.Out.WriteLine(prefix + message);
            if (logType == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
            {
                Console.Out.WriteLine(stackTrace);
            }
            Application.RaiseLogMessage(message, stackTrace, logType);
        }
    }

    public partial class Logger : ILogger
    {
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
            logEnabled = true;
            filterLogType = LogType.Log;
        }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }

        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception) return true;
            if (filterLogType != LogType.Exception) return logType <= filterLogType;
            return false;
        }

        private static string GetString(object message)
        {
            return message != null ? message.ToString() : "Null";
        }

        public void Log(LogType logType, object message)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", GetString(message));
        }

        public void Log(LogType logType, object message, Object context)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", GetString(message));
        }

        public void LogFormat(LogType logType, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args);
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args);
        }

        public void LogException(Exception exception) { LogException(exception, null); }

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled) logHandler.LogException(exception, context);
        }
    }

    public static partial class Debug
    {
        private static readonly ILogHandler s_DefaultHandler = new DebugLogHandler();
        private static readonly ILogger s_Logger = new Logger(s_DefaultHandler);

        internal static void ResetLogger()
        {
            s_Logger.logHandler = s_DefaultHandler;
            s_Logger.logEnabled = true;
            s_Logger.filterLogType = LogType.Log;
        }

        public static ILogger unityLogger { get { return s_Logger; } }

        /// <summary>
        /// Always false in this stub. In Unity it is true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { s_Logger.Log(LogType.Log, message); }
        public static void Log(object message, Object context) { s_Logger.Log(LogType.Log, message, context); }
        public static void LogFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Log, format, args); }
        public static void LogWarning(object message) { s_Logger.Log(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { s_Logger.Log(LogType.Warning, message, context); }
        public static void LogError(object message) { s_Logger.Log(LogType.Error, message); }
        public static void LogError(object message, Object context) { s_Logger.Log(LogType.Error, message, context); }
        public static void LogException(Exception exception) { s_Logger.LogException(exception); }
        /// <summary>
        /// The context is dropped before it reaches the logger, so a handler set on unityLogger
        /// gets null. Unity passes the context on to unityLogger.LogException.
        /// </summary>
        public static void LogException(Exception exception, Object context) { s_Logger.LogException(exception); }
        public static void LogAssertion(object message) { s_Logger.Log(LogType.Assert, message); }

        /// <summary>
        /// These draw nothing in this stub. In Unity they draw lines in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static partial class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            // Returns the .NET runtime's trace text: "at Type.Method(...)" lines that include
            // System.Environment's own frames. Unity writes each frame as Class:Method (args).
            return Environment.StackTrace;
        }

    }
}
