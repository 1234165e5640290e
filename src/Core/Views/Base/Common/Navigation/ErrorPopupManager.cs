/*
 * Turns global command-error events into error popups on the main thread. Init subscribes the two
 * handlers. A game error whose fault code is 99 gets its own popup with a Download button that
 * opens the update URL. Every other game or auth error goes through OnCommandError, which fills in
 * a missing message and logs a warning. It then shows either a native message box or an error
 * popup, and raises ErrorOccured.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Dependencies.Build;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Navigation
{
	public static class ErrorPopupManager
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Raised after each dialog that OnCommandError requests. The code-99 Download path does
		/// not raise it.
		/// </summary>
		public static event Action ErrorOccured;

		public static void Init()
		{
			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventGameCmdError>("ErrorPopupManager.OnGameCommandError", OnGameCommandError);
			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventAuthCmdError>("ErrorPopupManager.OnAuthCommandError", OnAuthCommandError);
		}

		private static void OnAuthCommandError(GlobalEventAuthCmdError e)
		{
			OnCommandError(e.Tag, e.FaultDto, e);
		}

		private static void OnGameCommandError(GlobalEventGameCmdError e)
		{
			FaultDto faultDto = e.FaultDto;
			// This branch skips the logging and ErrorOccured. Its result delegate ignores which
			// result came back and opens BuildSettingsConfig.UpdateUrl for any of them.
			if (faultDto != null && faultDto.Code == 99)
			{
				AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContextState
				{
					Message = e.Message.MainMessage,
					Caption = e.Message.Caption,
					Buttons = ErrorDialogResult.Download,
					OnDialogResult = delegate(ErrorDialogResult result)
					{
						Application.OpenURL(BuildSettingsConfig.UpdateUrl);
					}
				});
			}
			else
			{
				OnCommandError(e.Tag, faultDto, e);
			}
		}

		private static void OnCommandError(string tag, FaultDto faultDto, GlobalEventCmdError e)
		{
			// The message falls back in order: the text already present, then the fault's message,
			// then the localized unknown-error text, then the fixed English string when Localize
			// returns null. The chosen text is written back into e.Message, so the log and the
			// dialog both use it.
			if (string.IsNullOrEmpty(e.Message.MainMessage))
			{
				if (faultDto != null)
				{
					e.Message.MainMessage = faultDto.Message;
				}
				if (string.IsNullOrEmpty(e.Message.MainMessage))
				{
					e.Message.MainMessage = (Localizer.Instance.Localize("model-logic-errorManager-unknown") ?? "Unknown error. Please, try again");
				}
			}
			if (faultDto == null)
			{
				Log.WarnFormat("{0}: {1}", new object[]
				{
					tag,
					e.Message.MainMessage
				});
			}
			else
			{
				// The fault's own ToString output is appended, so the warning carries the full
				// fault next to the resolved message.
				Log.WarnFormat("{0}: {1}\nFaultDto - {2}", new object[]
				{
					tag,
					e.Message.MainMessage,
					faultDto.ToString()
				});
			}
			// The dialog is requested before ErrorOccured fires, so subscribers run after the
			// popup or message box was asked for.
			ShowDialog(e.NativePopup, e.Message, e.Buttons, e.ResultProcessingAction, e.TimeoutMs);
			Action errorOccured = ErrorPopupManager.ErrorOccured;
			if (errorOccured != null)
			{
				errorOccured();
			}
		}

		private static void ShowDialog(bool native, CmdErrorMessage messages, ErrorDialogResult buttons, Action<ErrorDialogResult> action, int timeoutMs)
		{
			// The native box uses a localized generic title instead of the message's caption. It
			// carries no exception data, message type or timeout.
			if (native)
			{
				string title = Localizer.Instance.Localize("model-logic-errorManager-nativePopupCaption");
				AppViewModel.Dialogs.OpenNativeMessageBox(title, messages.MainMessage, buttons, action);
			}
			else
			{
				AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContextState
				{
					Message = messages.MainMessage,
					Caption = messages.Caption,
					ErrorData = messages.ExceptionMessage,
					ErrorMessageType = messages.ErrorMessageType,
					Buttons = buttons,
					OnDialogResult = action,
					TimeoutMs = timeoutMs
				});
			}
		}
	}
}
