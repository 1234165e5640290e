/*
 * Shows a native message box with a caption, a message, a button array and a cancellable flag, and
 * passes the result to a string callback.
 */
using System;

namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface INativeDialogs
    {
        void ShowMessageBox(string caption, string message, string[] buttons, bool cancellable, Action<string> onClickAction);
    }
}
