/*
 * Turns command-error events from the game server and from auth into error dialogs. Init registers
 * two handlers with StaticEvent under string keys. Both handlers feed OnCommandError, which fills
 * in a missing message, logs a warning, shows either a native message box or an error popup
 * through ShowDialog, and then raises ErrorOccured. A game error whose fault code is
 * Generic_InvalidClientVersion skips that shared path and shows a download popup instead.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    using System;
    using System.Reflection;

    using Assets.Core.Dependencies.Build;
    using Assets.Core.Dependencies.Logging;
    using Assets.Core.Model.Common.Errors;
    using Assets.Core.Model.Common.Events;
    using Assets.Core.Model.Common.Localization;
    using Assets.Core.Model.Network.GameServer.Dto;
    using Assets.Core.Model.Network.GameServer.Utils;
    using Assets.Core.ViewModel.Common.Contextes.States;

    using UnityEngine;

    /// <summary>
    /// Является представителем сервера в UI. Обрабатывает <c>Networking.GameCommandError</c>.
    /// </summary>
    internal static class ErrorPopupManager
    {
        #region Static Fields

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Events

        /// <summary>
        /// The error occured.
        /// </summary>
        public static event Action ErrorOccured;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The init.
        /// </summary>
        public static void Init()
        {
            // Errors raised before Init has run reach no handler in this class.
            StaticEvent.SubscribeAsyncOnMainThread<GlobalEventGameCmdError>
                (
                    "ErrorPopupManager.OnGameCommandError", 
                    OnGameCommandError);

            StaticEvent.SubscribeAsyncOnMainThread<GlobalEventAuthCmdError>
                (
                    "ErrorPopupManager.OnAuthCommandError", 
                    OnAuthCommandError);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The on auth command error.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnAuthCommandError(GlobalEventAuthCmdError e)
        {
            // Auth errors have no special case and go straight to the shared path, with the
            // event's own fault passed through.
            OnCommandError(e.Tag, e.FaultDto, e);
        }

        /// <summary>
        /// The on game command error.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnGameCommandError(GlobalEventGameCmdError e)
        {
            var faultDto = e.FaultDto;
            if (null != faultDto && faultDto.ErrorCode == ErrorCode.Generic_InvalidClientVersion)
            {
                // This popup uses the event's message as it is, with no fallback text. It skips
                // the log and ErrorOccured, and offers only the Download button.
                AppViewModel.ErrorAlerts.OpenSync(
                    PopupType.ErrorPopup,
                    new ErrorPopupContextState
                    {
                        Message = e.Message.MainMessage,
                        Caption = e.Message.Caption,
                        Buttons = ErrorDialogResult.Download,
                        OnDialogResult = res =>
                        {
                            // The dialog result is ignored, so any answer to the popup opens the
                            // update URL.
                            Application.OpenURL(BuildSettings.UpdateUrl);
                        }
                    });
                return;
            }

            // Any other error, including one with a null fault, takes the shared path.
            OnCommandError(e.Tag, faultDto, e);
        }

        /// <summary>
        /// The on command error.
        /// </summary>
        /// <param name="tag">
        /// The tag.
        /// </param>
        /// <param name="faultDto">
        /// The fault dto.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnCommandError(string tag, FaultDto faultDto, GlobalEventCmdError e)
        {
            // The message text is picked in this order: the event's own MainMessage, then
            // faultDto.Message, then the localized unknown-error text, then the English literal.
            // For example, an empty MainMessage with a null fault ends with the localized text.
            // The event's message object is changed in place, so anything that reads it later sees
            // the filled-in text.
            if (string.IsNullOrEmpty(e.Message.MainMessage))
            {
                if (null != faultDto)
                {
                    e.Message.MainMessage = faultDto.Message;
                }

                if (string.IsNullOrEmpty(e.Message.MainMessage))
                {
                    // The ?? only replaces a null result from Localize; an empty string that
                    // Localize returns is kept as it is.
                    e.Message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unknown") 
                        ?? "Unknown error. Please, try again";
                }
            }

            // Every error is logged as a warning prefixed by the tag, and the fault's ToString
            // dump is added when a fault exists.
            if (null == faultDto)
            {
                Log.WarnFormat("{0}: {1}", tag, e.Message.MainMessage);
            }
            else
            {
                Log.WarnFormat("{0}: {1}\nFaultDto - {2}", tag, e.Message.MainMessage, faultDto.ToString());
            }

            // The dialog is requested before ErrorOccured fires, so subscribers run after the
            // popup or message box has been asked for.
            ShowDialog(
                e.NativePopup, 
                e.Message, 
                e.Buttons, 
                e.ResultProcessingAction, 
                e.TimeoutMs);

            // The null check covers the case where no handler is subscribed.
            if (null != ErrorOccured)
            {
                ErrorOccured();
            }
        }

        /// <summary>
        /// The show dialog.
        /// </summary>
        /// <param name="native">
        /// The native.
        /// </param>
        /// <param name="messages">
        /// The messages.
        /// </param>
        /// <param name="buttons">
        /// The buttons.
        /// </param>
        /// <param name="action">
        /// The action.
        /// </param>
        private static void ShowDialog(
            bool native, 
            CmdErrorMessage messages, 
            ErrorDialogResult buttons, 
            Action<ErrorDialogResult> action, 
            int timeoutMs)
        {
            // The native branch uses its own localized caption. It passes only MainMessage, the
            // buttons and the callback, so Caption, ExceptionMessage, ErrorMessageType and
            // timeoutMs reach only the popup branch.
            if (native)
            {
                var caption = Localizer.Instance.Localize("model-logic-errorManager-nativePopupCaption");
                AppViewModel.Dialogs.OpenNativeMessageBox(caption, messages.MainMessage, buttons, action);

                return;
            }

            AppViewModel.ErrorAlerts.OpenSync(
                PopupType.ErrorPopup,
                new ErrorPopupContextState
                {
                    Message = messages.MainMessage, 
                    Caption = messages.Caption, 
                    ErrorData = messages.ExceptionMessage, 
                    ErrorMessageType =  messages.ErrorMessageType,
                    Buttons = buttons, 
                    OnDialogResult = action,
                    TimeoutMs = timeoutMs
                });
        }

        #endregion
    }
}
