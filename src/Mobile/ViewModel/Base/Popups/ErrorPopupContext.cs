using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Error dialog: caption, message, the error details and one button per result in the state's
    /// Buttons flags. A button closes the popup and reports its result to OnDialogResult.
    /// </summary>
    public class ErrorPopupContext : PopupContext<ErrorPopupContextState>
    {
        public readonly StringProperty Caption = new StringProperty();
        public readonly StringProperty Message = new StringProperty();
        public readonly StringProperty ErrorData = new StringProperty();
        public readonly IntProperty ErrorMessageType = new IntProperty();
        public readonly ContextList<ErrorPopupButtonContext> Buttons = new ContextList<ErrorPopupButtonContext>();

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            Caption.Set(CurrentState.Caption);
            Message.Set(CurrentState.Message);
            ErrorData.Set(CurrentState.ErrorData);
            ErrorMessageType.Set((int) CurrentState.ErrorMessageType);

            // The first button is the recommended one; every button gets the state's timeout,
            // which only the results with a timer use.
            var results = DialogHelper.FetchButtons(CurrentState.Buttons);
            Buttons.Set(results.Select((result, index) => new ErrorPopupButtonContext.Params
            {
                State = index == 0 ? ButtonState.Recommended : ButtonState.Regular,
                ErrorDialogResult = result,
                TimeoutMs = CurrentState.TimeoutMs,
                OnClick = OnButtonClick
            }).ToList());
        }

        private void OnButtonClick(ErrorDialogResult result)
        {
            // Closed at once: the result handler may open the next error popup of the same type.
            Close(true);
            if (CurrentState.OnDialogResult != null)
                CurrentState.OnDialogResult(result);
        }
    }
}
