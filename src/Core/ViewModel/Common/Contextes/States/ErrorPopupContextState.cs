using System;
using Assets.Core.Model.Common.Errors;

namespace Assets.Core.ViewModel.Common.Contextes.States
{
    /// <summary>
    /// What an error popup shows and whom it tells the pressed button. A TimeoutMs of 0 means the
    /// popup waits for the player.
    /// </summary>
    public class ErrorPopupContextState
    {
        public string Caption;
        public string Message;
        public string ErrorData;
        public ErrorType ErrorMessageType;
        public ErrorDialogResult Buttons;
        public Action<ErrorDialogResult> OnDialogResult;
        public int TimeoutMs;
    }
}
