/*
 * Opens messages either as the in-app alert popup or as a native message box. The native overloads
 * turn flag-combined DialogResult or ErrorDialogResult values into localized captions through
 * DialogHelper. When a button is pressed, its caption is mapped back to the enum before the
 * caller's callback runs.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Errors;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Core.ViewModel.Common.Navigation
{
	public class DialogManager
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public INativeDialogs NativeDialogs { get; set; }

		public void OpenMessageBox(string message, DialogResult buttons = DialogResult.Ok, bool isCancelable = true, Action<DialogResult> callback = null, string secondButtonText = null, string firstButtonText = null, bool isTextDirty = false, ButtonColor buttonColor = ButtonColor.Red, string title = null)
		{
			AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
			{
				Title = title,
				Message = message,
				Buttons = buttons,
				IsCancellable = isCancelable,
				OnDialogResult = callback,
				SecondButtonText = secondButtonText,
				FirstButtonText = firstButtonText,
				IsTextDirty = isTextDirty,
				FirstButtonColor = buttonColor
			});
		}

		public void OpenNativeMessageBox(string caption, string message, DialogResult buttons = DialogResult.Ok, Action<DialogResult> onCloseCallback = null)
		{
			Action<string> captionCallback = t =>
			{
				var handler = onCloseCallback;
				if (handler == null)
				{
					return;
				}
				// A caption that matches no known button is reported as the enum value 1.
				handler(DialogHelper.FetchDialogResultByButtonText(t));
			};
			this.OpenNativeMessageBox(caption, message, DialogHelper.FetchButtonsName(buttons), captionCallback);
		}

		/// <summary>
		/// Follows the DialogResult overload's flow, but with the ErrorDialogResult caption table
		/// and lookup.
		/// </summary>
		public void OpenNativeMessageBox(string caption, string message, ErrorDialogResult buttons = ErrorDialogResult.Yes, Action<ErrorDialogResult> onCloseCallback = null)
		{
			Action<string> captionCallback = t =>
			{
				var handler = onCloseCallback;
				if (handler == null)
				{
					return;
				}
				handler(DialogHelper.FetchErrorDialogResultByButtonText(t));
			};
			this.OpenNativeMessageBox(caption, message, DialogHelper.FetchButtonsName(buttons), captionCallback);
		}

		private void OpenNativeMessageBox(string caption, string message, string[] buttons, Action<string> onCloseCallback)
		{
			// Without NativeDialogs nothing is shown and onCloseCallback never runs, so the caller
			// gets no answer; only an error is logged.
			if (this.NativeDialogs == null)
			{
				DialogManager.Log.Error("Instance of NativeDialogs is null");
				return;
			}
			this.NativeDialogs.ShowMessageBox(caption, message, buttons, false, onCloseCallback);
		}
	}
}
