/*
 * Opens dialogs two ways: in-game alert popups built from an AlertPopupContextState, and
 * platform-native message boxes. The native overloads turn a button enum into button captions
 * through DialogHelper and wrap the caller's callback, so the pressed caption is mapped back to
 * the same enum type. Both overloads funnel into one private method that forwards to
 * AppView.NativeDialogs.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Errors;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public class DialogManager : IDialogManager
    {
        /// <summary>
        /// Logger named after the declaring type, which is found by reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public void OpenMessageBox(string message, DialogResult buttons = DialogResult.Ok,
                                   bool isCancelable = true, Action<DialogResult> callback = null,
                                   string secondButtonText = null, string firstButtonText = null, bool isTextDirty = false, EButtonColor firstEButtonColor = EButtonColor.Red, string title = null)
        {
            // Every argument is copied onto the popup state, and the callback is stored as its
            // OnDialogResult.
            AppViewModel.Alerts.Open(PopupType.AlertPopup,
                                     new AlertPopupContextState
                                     {
                                         Title = title,
                                         Message = message,
                                         Buttons = buttons,
                                         IsCancellable = isCancelable,
                                         OnDialogResult = callback,
                                         SecondButtonText = secondButtonText,
                                         FirstButtonText = firstButtonText,
                                         IsTextDirty = isTextDirty,
                                         FirstButtonColor = firstEButtonColor
                                     });
        }

        public void OpenNativeMessageBox(string caption, string message, DialogResult buttons = DialogResult.Ok, Action<DialogResult> onCloseCallback = null)
        {
            // A null callback still gets a wrapper, so the native dialog always has a handler; the
            // press is then ignored.
            Action<string> confirmHandle = (t) =>
                {
                    if (onCloseCallback != null)
                        onCloseCallback(DialogHelper.FetchDialogResultByButtonText(t));
                };

            OpenNativeMessageBox(caption, message, DialogHelper.FetchButtonsName(buttons), confirmHandle);
        }

        public void OpenNativeMessageBox(string caption, string message, ErrorDialogResult buttons = ErrorDialogResult.Yes, Action<ErrorDialogResult> onCloseCallback = null)
        {
            // Same wrapping as the DialogResult overload, but the caption maps to an
            // ErrorDialogResult.
            Action<string> confirmHandle = (t) =>
            {
                if (onCloseCallback != null)
                    onCloseCallback(DialogHelper.FetchErrorDialogResultByButtonText(t));
            };

            OpenNativeMessageBox(caption, message, DialogHelper.FetchButtonsName(buttons), confirmHandle);
        }

        private void OpenNativeMessageBox(string caption, string message, string[] buttons, Action<string> onCloseCallback)
        {
            // Without native dialogs the request is logged and dropped, and the caller's callback
            // never runs.
            if (AppView.NativeDialogs == null)
            {
                Log.Error("Instance of NativeDialogs is null");
                return;
            }
            AppView.NativeDialogs.ShowMessageBox(caption, message, buttons, false, onCloseCallback);
        }
    }
}
