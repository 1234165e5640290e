/*
 * Defines a generic alert popup. The abstract base declares the bindable message, cancel flag,
 * button labels and colour, plus the four handlers a view calls. AlertPopupContext fills these
 * from its state, with SetupButtons turning the state's DialogResult into an ordered array of
 * results and labelling each slot. A click closes the popup and then passes that slot's result to
 * the state's callback.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public abstract class AlertBaseContext<TState> : PopupContext<TState> where TState : class
    {
        public readonly BoolProperty IsCancellable = new BoolProperty();
        public readonly StringProperty Message = new StringProperty();
        public readonly StringProperty FirstButtonText = new StringProperty();
        public readonly StringProperty SecondButtonText = new StringProperty();
        public readonly StringProperty ThirdButtonText = new StringProperty();
        public readonly IntProperty FirstButtonColor = new IntProperty();

        public abstract void CancelAlert();
        public abstract void FirstButtonClickCallback();
        public abstract void SecondButtonClickCallback();
        public abstract void ThirdButtonClickCallback();
    }

    public class AlertPopupContext : AlertBaseContext<AlertPopupContextState>
    {
        /// <summary>
        /// Ordered results from DialogHelper.FetchButtons. Index 0 backs the first button, 1 the
        /// second and 2 the third.
        /// </summary>
        protected DialogResult[] CurrentButtons;

        public readonly BoolProperty IsTextDirty = new BoolProperty();

        protected override void Set() {
            Message.Set(CurrentState.Message);
            SetupButtons(CurrentState.Buttons);
            IsCancellable.Set(CurrentState.IsCancellable);
            IsTextDirty.Set(CurrentState.IsTextDirty);
            FirstButtonColor.Set((int) CurrentState.FirstButtonColor);
        }

        public override void FirstButtonClickCallback() { PerfomDialogResult(0); }
        public override void SecondButtonClickCallback() { PerfomDialogResult(1); }
        public override void ThirdButtonClickCallback() { PerfomDialogResult(2); }

        public override void CancelAlert() {
            if(!CurrentState.IsCancellable) { return; }
            TryClose();
            // Cancelling reports DialogResult.None, and only when the state allows cancelling.
            RaiseDialogResultEvent(DialogResult.None);
        }

        protected virtual void PerfomDialogResult(int buttonNum) {
            TryClose();
            // Close is requested before the callback runs. buttonNum must be below
            // CurrentButtons.Length.
            RaiseDialogResultEvent(CurrentButtons[buttonNum]);
        }

        protected virtual void SetupButtons(DialogResult buttons) {
            CurrentButtons = DialogHelper.FetchButtons(buttons);
            
            SetButtonText(FirstButtonText, 0, CurrentState.FirstButtonText);
            // The second label is written on every setup, so it always matches the current state.
            SetButtonText(SecondButtonText, 1, CurrentState.SecondButtonText);
            // The third label never takes text from the state, so it always shows the default text
            // for its result.
            SetButtonText(ThirdButtonText, 2);
        }

        protected virtual void SetButtonText(StringProperty property, int num, string text = null) {
            // Slots beyond the fetched results get an empty label. For example, with two results,
            // num 2 sets ThirdButtonText to empty.
            if(CurrentButtons.Length <= num) {
                property.Set(string.Empty);
                return;
            }

            // Only a null override falls back to the result's default text; an empty string is
            // kept as the label.
            var buttonText = text ?? DialogHelper.FetchButtonTextByResult(CurrentButtons[num]);
            property.Set(buttonText);
        }

        protected void RaiseDialogResultEvent(DialogResult result) {
            if(CurrentState.OnDialogResult != null) CurrentState.OnDialogResult(result);
        }

        protected virtual void TryClose() { Close(true); }
    }
}
