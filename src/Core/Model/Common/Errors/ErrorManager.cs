/*
 * Routes a fault to one error handler and asks that handler how to react: side effects, message,
 * dialog buttons, and whether a native popup is needed. Handlers are tried in a fixed order, and
 * the first whose CanProcess accepts the fault wins. UnknownErrorHandler takes everything else.
 * SetState and Clear are passed to every handler, including the fallback.
 */
using System.Reflection;
using Assets.Core.Model.Common.Errors.Handlers;
using Assets.Core.Model.Common.Logging.NetworkErrors;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;
using ErrorHandler = Assets.Core.Model.Common.Errors.Handlers.ErrorHandler;

namespace Assets.Core.Model.Common.Errors {
    public class ErrorManager {
        static readonly Dependencies.Logging.ILog Log = Dependencies.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ErrorHandler _unknownErrorHandler = new UnknownErrorHandler();
        /// <summary>
        /// Order matters: a fault that several handlers accept goes to the earliest in this array.
        /// </summary>
        private readonly ErrorHandler[] _handlers = {
            new ConnectionErrorHandler(),
            new ServerErrorHandler(),
            new SpecificLogicErrorHandler(),
            new LogicErrorHandler()
        };

        public void SetState(ErrorManagerState state) {
            foreach (var handler in _handlers) {
                handler.SetState(state);
            }
            _unknownErrorHandler.SetState(state);
        }

        /// <summary>
        /// Can throw exception (for example if internet not reachable you need to show native popup
        /// and so send log manually). Avoid using this void without need
        /// </summary>
        public void Process(FaultDto faultDto, ErrorSource source) {
            var handler = ResolveHandler(faultDto);
            handler.Process(faultDto, source);
        }

        public CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source) {
            var handler = ResolveHandler(faultDto);
            return handler.GetMessage(faultDto, source);
        }

        public ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source, bool forceRelogin, ErrorDialogResult availableButtons) {
            ErrorDialogResult result;
            // forceRelogin bypasses the handler and offers only Relogin and Support.
            if (forceRelogin) {
                result = ErrorDialogResult.Relogin | ErrorDialogResult.Support;
            }
            else {
                var handler = ResolveHandler(faultDto);
                result = handler.GetButtons(faultDto, source);
            }

            // Buttons the caller cannot show are logged as an error but still returned unchanged.
            // For example, result Retry|Support with available Retry logs Support.
            var unknown = result & ~availableButtons;
            if (unknown > 0) {
                Log.ErrorFormat("Not processed buttons detected: {0}. ErrorSource - {1}. ErrorCode - {2}", unknown, source, (int)faultDto.ErrorCode);
            }
            return result;
        }

        public bool NeedNativePopup(FaultDto faultDto, ErrorSource source) {
            var handler = ResolveHandler(faultDto);
            return handler.NeedNativePopup(faultDto, source);
        }

        public void Clear() {
            _unknownErrorHandler.Clear();
            foreach (var handler in _handlers) {
                handler.Clear();
            }
        }

        private ErrorHandler ResolveHandler(FaultDto faultDto) {
            foreach (var handler in _handlers) {
                if (handler.CanProcess(faultDto))
                    return handler;
            }
            return _unknownErrorHandler;
        }
    }
}
