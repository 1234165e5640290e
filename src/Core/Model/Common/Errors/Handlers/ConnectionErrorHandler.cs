/*
 * Handles network failures: a WebException whose status is one of the listed connection statuses,
 * or whose direct inner exception is a SocketException. "Network unreachable" means a socket
 * NetworkUnreachable code or a DNS name resolution failure. It gets a short localized message, a
 * native popup and state-dependent buttons. Other connection failures get a message chosen by
 * ErrorSource, with troubleshooting steps, exception detail and user info.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Logging.NetworkErrors;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;

namespace Assets.Core.Model.Common.Errors.Handlers {
    public class ConnectionErrorHandler : ErrorHandler {
        /// <summary>
        /// Pending, Timeout and RequestCanceled count as connection errors too, so timed-out or
        /// cancelled requests are routed here rather than to later handlers.
        /// </summary>
        private static readonly WebExceptionStatus[] ConnectionStatuses = {
            WebExceptionStatus.NameResolutionFailure,
            WebExceptionStatus.ConnectFailure,
            WebExceptionStatus.ReceiveFailure,
            WebExceptionStatus.SendFailure,
            WebExceptionStatus.PipelineFailure,
            WebExceptionStatus.ConnectionClosed,
            WebExceptionStatus.KeepAliveFailure,
            WebExceptionStatus.Pending,
            WebExceptionStatus.Timeout,
            WebExceptionStatus.ProxyNameResolutionFailure,
            WebExceptionStatus.RequestCanceled
        };

        /// <summary>
        /// Buttons for the unreachable case: Retry normally, Relogin while in Wizard state.
        /// SetState and Clear are the only writers.
        /// </summary>
        private ErrorDialogResult _networkUnreachableButtons = ErrorDialogResult.Retry;

        public override void SetState(ErrorManagerState state) {
            switch (state) {
                case ErrorManagerState.Wizard:
                    _networkUnreachableButtons = ErrorDialogResult.Relogin;
                    break;
                default:
                    _networkUnreachableButtons = ErrorDialogResult.Retry;
                    break;
            }
        }

        public override bool CanProcess(FaultDto faultDto) {
            return IsConnectionError(faultDto.Exception);
        }

        public override void Process(FaultDto faultDto, ErrorSource source) {
            // A network-error log is sent only when the log service settings exist and are enabled
            // and the fault has a LogResult. Otherwise Process does nothing.
            var logServiceSettings = AppModel.Settings.LogService;
            if (logServiceSettings != null && logServiceSettings.IsEnabled) {
                if (faultDto.LogResult != null) {
                    AppModel.LogService.LogStartNetworkUnreachable();
                    new LogNetworkErrorCmd(faultDto.LogResult).Execute();
                }
            }
        }
        
        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source) {
            SocketError socketErrorCode;
            var isSocketError = IsSocketError(faultDto.Exception, out socketErrorCode);
            // This is the same test as IsNetworkUnreachable, done inline because socketErrorCode
            // is reused further down.
            if ((isSocketError && socketErrorCode == SocketError.NetworkUnreachable) || IsWebError(faultDto.Exception, WebExceptionStatus.NameResolutionFailure)) {
                var message = new CmdErrorMessage();
                message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-networkError");
                message.ErrorMessageType = ErrorType.Connection;
                return message;
            } else {
                var message = new CmdErrorMessage();
                switch (source) {
                    case ErrorSource.Auth:
                        message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringAuthentication");
                        message.Caption = Localizer.Instance.Localize("model-logic-errorManager-socketError-caption");
                        break;
                    case ErrorSource.SignIn:
                        message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringSingIn");
                        message.Caption = Localizer.Instance.Localize("model-logic-errorManager-socketError-caption");
                        break;
                    case ErrorSource.AutoRefresh:
                        message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringAutorefresh");
                        message.Caption = Localizer.Instance.Localize("model-logic-errorManager-socketError-caption");
                        break;
                    default:
                        message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringGameCommandExecution");
                        message.Caption = Localizer.Instance.Localize("model-logic-errorManager-socketError-caption");
                        break;
                }
                // socketErrorCode stays Success when the fault is not a socket error, and then no
                // suffix is added. A ConnectionRefused socket error appends " Code:
                // ConnectionRefused".
                var strCode = socketErrorCode != SocketError.Success ? string.Format(" Code: {0}", socketErrorCode) : string.Empty;
                message.StepsMessage = GetSteps(StepsTypeId.StepsC);
                // The layout is "[Source] ", then the logic code and innermost exception message,
                // then the code suffix, a newline, and the time-and-settings block.
                message.ExceptionMessage = string.Format("[{0}] ", source) + GetExceptionMessage(faultDto) + strCode + System.Environment.NewLine + GetUserInfo();
                message.ErrorMessageType = ErrorType.Connection;
                return message;
            }
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source) {
            // Unreachable faults take priority over the per-source choice below.
            if (IsNetworkUnreachable(faultDto.Exception)) {
                return _networkUnreachableButtons;
            }

            // Auth can only retry; SignIn can retry, log out or contact support; AutoRefresh
            // forces a relogin. Any other source can continue or relogin.
            switch (source) {
                case ErrorSource.Auth:
                    return ErrorDialogResult.Retry;
                case ErrorSource.SignIn:
                    return ErrorDialogResult.Retry | ErrorDialogResult.LogOut | ErrorDialogResult.Support;
                case ErrorSource.AutoRefresh:
                    return ErrorDialogResult.Relogin;
                default:
                    return ErrorDialogResult.Continue | ErrorDialogResult.Relogin;
            }
        }

        public override bool NeedNativePopup(FaultDto faultDto, ErrorSource source) {
            return IsNetworkUnreachable(faultDto.Exception);
        }

        public override void Clear() {
            base.Clear();
            _networkUnreachableButtons = ErrorDialogResult.Retry;
        }

        #region Utility stuff

        /// <summary>
        /// Any SocketException that is the direct inner exception of a WebException qualifies,
        /// whatever its code or the WebException status.
        /// </summary>
        public static bool IsConnectionError(System.Exception exception) {
            SocketError errorCode;
            return IsSocketError(exception, out errorCode) || IsWebError(exception, ConnectionStatuses);
        }

        private static bool IsNetworkUnreachable(System.Exception exception) {
            SocketError errorCode;
            var isSocketError = IsSocketError(exception, out errorCode);
            return (isSocketError && errorCode == SocketError.NetworkUnreachable) || IsWebError(exception, WebExceptionStatus.NameResolutionFailure);
        }

        /// <summary>
        /// Returns false for anything that is not a WebException, including null.
        /// </summary>
        private static bool IsWebError(System.Exception exception, params WebExceptionStatus[] statuses) {
            var webException = exception as WebException;
            if (webException == null) {
                return false;
            }
            return statuses.Contains(webException.Status);
        }

        private static bool IsSocketError(System.Exception exception, out SocketError code) {
            // code is set to Success first, so callers see Success whenever this returns false. A
            // bare SocketException, or one nested deeper than the direct inner exception, is not
            // recognised.
            code = SocketError.Success;
            var webException = exception as WebException;
            if (webException == null) {
                return false;
            }
            var socketException = webException.InnerException as SocketException;
            if (socketException == null) {
                return false;
            }
            code = (SocketError)socketException.ErrorCode;
            return true;
        }

        #endregion

    }
}
