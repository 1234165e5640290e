using System;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Core.ViewModel.Common.Contextes.States
{
    /// <summary>
    /// What an alert popup shows and whom it tells the pressed button. Null button texts take the
    /// default text of the button's result.
    /// </summary>
    public class AlertPopupContextState
    {
        public string Title;
        public string Message;
        public DialogResult Buttons;
        public bool IsCancellable;
        public bool IsTextDirty;
        public string FirstButtonText;
        public string SecondButtonText;
        public ButtonColor FirstButtonColor;
        public Action<DialogResult> OnDialogResult;
    }
}
