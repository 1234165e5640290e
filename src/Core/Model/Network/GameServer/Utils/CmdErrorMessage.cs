/*
 * Holds the texts of a command error report (main, exception, steps, caption) together with its
 * error type.
 */
using Assets.Core.Model.Common.Errors;

namespace Assets.Core.Model.Network.GameServer.Utils {
    public class CmdErrorMessage
    {
        public string MainMessage;
        public string ExceptionMessage;
        public string StepsMessage;
        public string Caption;
        public ErrorType ErrorMessageType;
    }
}
