using System;

namespace VALTERO.Logging {
    /// <summary>
    /// A named source of log lines: Info, Warning, Error and eXception.
    /// </summary>
    public interface ILogContext {
        void I(string format, params object[] args);
        void W(string format, params object[] args);
        void E(string format, params object[] args);
        void X(Exception exception);
    }
}
