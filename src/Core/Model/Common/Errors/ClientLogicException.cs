/*
 * Exception for client-side logic failures, with an optional ErrorCode; overloads without a code
 * leave Code at its default value. The format overloads build the message with string.Format and
 * chain to the plain-message constructors. A format string that its arguments cannot satisfy
 * throws FormatException during construction.
 */
using System;

namespace Assets.Core.Model.Common.Errors {
    public class ClientLogicException : Exception {
        public ErrorCode Code;

        public ClientLogicException(string message, Exception inner)
            : base(message, inner) {}

        /// <summary>
        /// The cast to Exception selects the (message, inner) constructor. An untyped null would
        /// also fit the (format, arg0) and params overloads.
        /// </summary>
        public ClientLogicException(string message)
            : this(message, (Exception)null) {}

        public ClientLogicException(string format, object arg0)
            : this(string.Format(format, arg0)) {}

        public ClientLogicException(string format, object arg0, object arg1)
            : this(string.Format(format, arg0, arg1)) {}

        public ClientLogicException(string format, params object[] args)
            : this(string.Format(format, args)) {}

        public ClientLogicException(ErrorCode code, string message, Exception inner)
            : base(message, inner) {
            Code = code;
        }
        public ClientLogicException(ErrorCode code, string message)
            : this(code, message, (Exception)null) { }

        public ClientLogicException(ErrorCode code, string format, object arg0)
            : this(code, string.Format(format, arg0)) { }

        public ClientLogicException(ErrorCode code, string format, object arg0, object arg1)
            : this(code, string.Format(format, arg0, arg1)) { }

        public ClientLogicException(ErrorCode code, string format, params object[] args)
            : this(code, string.Format(format, args)) { }
    }
}
