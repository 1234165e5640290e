/*
 * Accepts every fault and shows a generic unexpected-error text. Auth and SignIn share one
 * caption, and every other source gets the game-command caption. The log text keeps the source,
 * the exception message and the user info. Buttons are log out, retry and support during sign-in,
 * and otherwise continue, relogin and support.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;

namespace Assets.Core.Model.Common.Errors.Handlers
{
    public class UnknownErrorHandler : ErrorHandler
    {
        public UnknownErrorHandler()
        {
        }

        public override bool CanProcess(FaultDto faultDto)
        {
            // Because this returns true for every fault, any more specific handler has to be asked
            // before this one to get a chance to handle the fault.
            return true;
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var result = new CmdErrorMessage();
            switch (source)
            {
                case ErrorSource.Auth:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unexpectedError");
                    result.Caption = Localizer.Instance.Localize("model-logic-errorManager-unexpectedErrorDuringAuthenticationOrSingIn-caption");
                    break;
                case ErrorSource.SignIn:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unexpectedError");
                    result.Caption = Localizer.Instance.Localize("model-logic-errorManager-unexpectedErrorDuringAuthenticationOrSingIn-caption");
                    break;
                default:
                    result.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unexpectedError");
                    result.Caption = Localizer.Instance.Localize("model-logic-errorManager-unexpectedErrorDuringGameCommandExecution-caption");
                    break;
            }
            result.ErrorMessageType = ErrorType.Unknown;
            // Unlike the logic handler, the exception text is kept, since it is the only detail
            // available about an unrecognized fault.
            result.ExceptionMessage = String.Format("[{0}] ", source) + GetExceptionMessage(faultDto) + Environment.NewLine + GetUserInfo();
            return result;
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            switch (source)
            {
                case ErrorSource.Auth:
                case ErrorSource.SignIn:
                    return ErrorDialogResult.LogOut | ErrorDialogResult.Retry | ErrorDialogResult.Support;
                default:
                    return ErrorDialogResult.Continue | ErrorDialogResult.Relogin | ErrorDialogResult.Support;
            }
        }
    }
}
