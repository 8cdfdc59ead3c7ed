using System;
using UnityEngine;

namespace VALTERO.Logging {
    /// <summary>
    /// Writes through UnityEngine.Debug, each line prefixed with the context's name.
    /// </summary>
    public class LogContext : ILogContext {
        private readonly string prefix;

        public LogContext(string name) {
            prefix = "[" + name + "] ";
        }

        public void I(string format, params object[] args) {
            Debug.Log(prefix + Format(format, args));
        }

        public void W(string format, params object[] args) {
            Debug.LogWarning(prefix + Format(format, args));
        }

        public void E(string format, params object[] args) {
            Debug.LogError(prefix + Format(format, args));
        }

        public void X(Exception exception) {
            Debug.LogException(exception);
        }

        /// <summary>
        /// Text without arguments is taken as it is, so braces in it need no escaping.
        /// </summary>
        internal static string Format(string format, object[] args) {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }

    /// <summary>
    /// Log lines that belong to no particular context.
    /// </summary>
    public static class Log {
        public static void W(string format, params object[] args) {
            Debug.LogWarning(LogContext.Format(format, args));
        }
    }
}
