// Stand-in for Unity's UnityEngine.Debug (engine stand-in): every message is one line on Debug.Writer and goes to Application.logMessageReceived.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly object s_Lock = new object();
        private static TextWriter s_Writer;
        [ThreadStatic]
        private static int s_Depth;

        // Where messages are written, one line each ("[Log] msg", "[Warning] msg", "[Error] msg", "[Exception] Type: msg").
        // Not part of Unity. Null means Console.Out (looked up at each write).
        public static TextWriter Writer
        {
            get { return s_Writer ?? Console.Out; }
            set { s_Writer = value; }
        }

        public static void Log(object message) => Write(LogType.Log, ToText(message), null);

        /// <summary>
        /// The context argument is ignored here, and in LogError below as well; in Unity it names
        /// the object that the Editor highlights when the message is selected in the Console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, ToText(message), null);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, Format(format, args), null);

        public static void LogWarning(object message) => Write(LogType.Warning, ToText(message), null);

        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, Format(format, args), null);

        public static void LogError(object message) => Write(LogType.Error, ToText(message), null);

        public static void LogError(object message, Object context) => Write(LogType.Error, ToText(message), null);

        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, Format(format, args), null);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null)
            {
                Write(LogType.Exception, "NullReferenceException: exception is null", null);
                return;
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }

        private static string ToText(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format ?? "Null";
            }
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException e)
            {
                // A bad format string is logged with the FormatException text added and nothing is
                // thrown, while Unity's LogFormat lets the FormatException reach the caller.
                return format + " (FormatException: " + e.Message + ")";
            }
        }

        private static string Label(LogType type)
        {
            switch (type)
            {
                case LogType.Error:
                    return "[Error] ";
                case LogType.Assert:
                    return "[Assert] ";
                case LogType.Warning:
                    return "[Warning] ";
                case LogType.Exception:
                    return "[Exception] ";
                default:
                    return "[Log] ";
            }
        }

        private static void Write(LogType type, string condition, string stackTrace)
        {
            lock (s_Lock)
            {
                try
                {
                    TextWriter writer = Writer;
                    writer.WriteLine(Label(type) + condition);
                    writer.Flush();
                }
                catch (ObjectDisposedException)
                {
                }
            }
            if (s_Depth > 0)
            {
                return;
            }
            s_Depth++;
            try
            {
                Application.RaiseLog(condition, stackTrace ?? "", type);
            }
            catch (Exception e)
            {
                lock (s_Lock)
                {
                    Writer.WriteLine("[Exception] " + e.GetType().Name + ": " + e.Message + " (in a log callback)");
                }
            }
            finally
            {
                s_Depth--;
            }
        }
    }
}
