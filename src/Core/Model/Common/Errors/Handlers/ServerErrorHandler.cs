/*
 * Handles faults caused by HTTP 500, 404 or 503 responses, which it recognizes by unwrapping a
 * WebException to its HttpWebResponse. GetMessage picks a localized text based on where the error
 * occurred and always uses the same HTTP caption. It records the source, the exception text and
 * the user info. GetButtons lets Auth and SignIn retry, log out or contact support, forces a
 * relogin after an auto refresh, and otherwise allows continue or relogin.
 */
using System;
using System.Net;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;

namespace Assets.Core.Model.Common.Errors.Handlers
{
    public class ServerErrorHandler : ErrorHandler
    {
        public ServerErrorHandler()
        {
        }

        public override bool CanProcess(FaultDto faultDto)
        {
           // Any other status, and any fault without an HTTP response, is left for other handlers.
           return IsHttpError(faultDto, HttpStatusCode.InternalServerError)
			    || IsHttpError(faultDto, HttpStatusCode.NotFound)
			    || IsHttpError(faultDto, HttpStatusCode.ServiceUnavailable);
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var result = new CmdErrorMessage();
            switch (source)
            {
                case ErrorSource.Auth:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpError");
                    break;
                case ErrorSource.SignIn:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpError");
                    break;
                case ErrorSource.AutoRefresh:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpErrorDuringAutorefresh");
                    break;
                default:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpErrorDuringGameCommandExecution");
                    break;
            }
            result.Caption = Localizer.Instance.Localize("model-logic-errorManager-httpError-caption");
            result.ExceptionMessage = String.Format("[{0}] ", source) + GetExceptionMessage(faultDto) + Environment.NewLine + GetUserInfo();
            result.ErrorMessageType = ErrorType.Server;
            return result;
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            switch (source)
            {
                case ErrorSource.Auth:
                case ErrorSource.SignIn:
                    return ErrorDialogResult.Retry | ErrorDialogResult.LogOut | ErrorDialogResult.Support;
                case ErrorSource.AutoRefresh:
                    return ErrorDialogResult.Relogin;
                default:
                    return ErrorDialogResult.Continue | ErrorDialogResult.Relogin;
            }
        }

	    /// <summary>
	    /// Returns false when the fault holds no WebException or the exception carries no HTTP
	    /// response, for example when the connection failed before any response arrived.
	    /// </summary>
	    public bool IsHttpError(FaultDto faultDto, HttpStatusCode code)
	    {
		    var webException = faultDto.Exception as WebException;
		    if(webException == null)
			    return false;

		    var httpResponse = webException.Response as HttpWebResponse;
		    if(httpResponse == null)
			    return false;

		    return httpResponse.StatusCode == code;
		}
    }
}
