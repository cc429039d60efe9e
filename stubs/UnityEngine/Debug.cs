// Stand-in for the Unity engine (UnityEngine): Debug logging, LogType and the UnityEngine.Assertions namespace.
using System;

namespace UnityEngine
{
    /// <summary>The kind of a log message.</summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>
    /// Writes messages to the console (Log to standard output, the rest to standard error) and
    /// reports each one to Application.logMessageReceived.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, Describe(message), string.Empty);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), string.Empty);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Describe(message), string.Empty);
        }

        public static void LogWarning(object message, Object context)
        {
            // The context argument is ignored here, as it is in the other overloads that take one;
            // Unity keeps it with the log entry so that the message points at that object.
            Write(LogType.Warning, Describe(message), string.Empty);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args), string.Empty);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Describe(message), string.Empty);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), string.Empty);
        }

        public static void LogErrorFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), string.Empty);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null)
            {
                Write(LogType.Exception, "Null exception", string.Empty);
                return;
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }

        private static string Describe(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        [ThreadStatic]
        private static bool s_reporting;

        internal static void Write(LogType type, string condition, string stackTrace)
        {
            switch (type)
            {
                case LogType.Log:
                    Console.Out.WriteLine(condition);
                    break;
                case LogType.Warning:
                    Console.Error.WriteLine("Warning: " + condition);
                    break;
                case LogType.Exception:
                    Console.Error.WriteLine("Exception: " + stackTrace);
                    break;
                default:
                    Console.Error.WriteLine("Error: " + condition);
                    break;
            }

            // A handler that logs is not reported to itself again.
            if (s_reporting)
            {
                return;
            }
            s_reporting = true;
            try
            {
                Application.ReportLog(condition, stackTrace, type);
            }
            finally
            {
                s_reporting = false;
            }
        }
    }
}

// The game's files name this namespace (using) but call nothing in it.
namespace UnityEngine.Assertions
{
}
