// Stand-in for UnityEngine's Debug and LogType (the Unity engine cannot be had here): every log
// call writes its message to the console (stdout) and raises Application.logMessageReceived with
// the message, a stack trace (for errors, asserts and exceptions) and the log type.
using System;
using System.Diagnostics;

namespace UnityEngine {
    public enum LogType {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public class Debug {
        internal static bool s_EchoToConsole = true;
        private static readonly object s_ConsoleLock = new object();
        [ThreadStatic]
        private static int t_Depth;

        public static void Log(object message) {
            // Log messages get no stack trace here, whereas Unity by default passes a script stack
            // trace with them to logMessageReceived.
            Write(LogType.Log, Text(message), null);
        }

        public static void LogFormat(string format, params object[] args) {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogWarning(object message) {
            Write(LogType.Warning, Text(message), null);
        }

        /// <summary>
        /// The context object is ignored here, unlike Unity, which ties the message to that object
        /// in the Editor console.
        /// </summary>
        public static void LogWarning(object message, Object context) {
            Write(LogType.Warning, Text(message), null);
        }

        public static void LogWarningFormat(string format, params object[] args) {
            Write(LogType.Warning, string.Format(format, args), null);
        }

        public static void LogError(object message) {
            Write(LogType.Error, Text(message), StackTraceHere());
        }

        /// <summary>
        /// As with LogWarning, context is ignored here, while Unity uses it to link the error to
        /// that object.
        /// </summary>
        public static void LogError(object message, Object context) {
            Write(LogType.Error, Text(message), StackTraceHere());
        }

        public static void LogErrorFormat(string format, params object[] args) {
            Write(LogType.Error, string.Format(format, args), StackTraceHere());
        }

        public static void LogException(Exception exception) {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context) {
            if (exception == null) {
                Write(LogType.Exception, "NullReferenceException: the exception to log is null", StackTraceHere());
                return;
            }
            string condition = exception.GetType().Name + ": " + exception.Message;
            string stackTrace = exception.StackTrace ?? string.Empty;
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException) {
                stackTrace += "Rethrow as " + inner.GetType().Name + ": " + inner.Message + "\n" + (inner.StackTrace ?? string.Empty);
            }
            Write(LogType.Exception, condition, stackTrace);
        }

        private static string Text(object message) {
            return message == null ? "Null" : message.ToString();
        }

        private static string StackTraceHere() {
            return new StackTrace(2, true).ToString();
        }

        private static void Write(LogType type, string condition, string stackTrace) {
            if (s_EchoToConsole) {
                string line;
                switch (type) {
                    case LogType.Warning:
                        line = "Warning: " + condition;
                        break;
                    case LogType.Error:
                        line = "Error: " + condition;
                        break;
                    case LogType.Assert:
                        line = "Assert: " + condition;
                        break;
                    case LogType.Exception:
                        line = condition + "\n" + stackTrace;
                        break;
                    default:
                        line = condition;
                        break;
                }
                lock (s_ConsoleLock) {
                    Console.Out.WriteLine(line);
                }
            }
            // A handler that logs is heard again, but not without end.
            if (t_Depth > 4) {
                return;
            }
            t_Depth++;
            try {
                Application.RaiseLog(condition, stackTrace ?? string.Empty, type);
            } catch (Exception e) {
                lock (s_ConsoleLock) {
                    Console.Out.WriteLine("Exception in a log handler: " + e);
                }
            } finally {
                t_Depth--;
            }
        }
    }
}
