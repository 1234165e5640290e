using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;
using IDeadlineState = Assets.Core.ViewModel.Common.Navigation.IDeadlineState;
using Resources = Assets.Core.Model.Gameplay.Common.Resources;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Base of the mini bank popups: a price, a description and an OK button. OK closes the popup
    /// and runs OnOkCallback, then reports true to OnOkCallbackWithBool; OnClose closes it and
    /// reports false. A state with a deadline closes the popup when the deadline passes.
    /// </summary>
    public abstract class MiniBankContext<TState> : CloseByTimerPopupContextRefreshable<TState>
        where TState : MiniBankContext<TState>.BaseState
    {
        public class BaseState : IDeadlineState
        {
            public readonly Resources Price;
            public readonly AdditionalResources AdditionalRes;
            public readonly Action OnOkCallback;
            public readonly Action<bool> OnOkCallbackWithBool;
            public readonly string Text;
            public readonly string ButtonText;

            public BaseState(Resources price, AdditionalResources additionalRes, Action onOkCallback,
                Action<bool> onOkCallbackWithBool, DateTime? deadLine, string text = null, string buttonText = null)
            {
                Price = price;
                AdditionalRes = additionalRes;
                OnOkCallback = onOkCallback;
                OnOkCallbackWithBool = onOkCallbackWithBool;
                Deadline = deadLine;
                Text = text;
                ButtonText = buttonText;
            }

            public DateTime? Deadline { get; set; }
        }

        public readonly ResourcesContext Resources = new ResourcesContext();
        public readonly DragonResourcesContext DragonResources = new DragonResourcesContext();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Refresh(UserReadGuard user)
        {
            SetInfo(user);

            // A subclass may close the popup in SetInfo; the texts are set all the same.
            string descriptionText;
            string buttonText;
            FillText(user, out descriptionText, out buttonText);
            DescriptionText.Set(descriptionText);
            ButtonText.Set(buttonText);
        }

        protected virtual void SetInfo(UserReadGuard user)
        {
            Resources.Set(user, GetPrice(user, CurrentState.Price), additionalResources: CurrentState.AdditionalRes);
        }

        protected virtual Resources GetPrice(UserReadGuard user, Resources price)
        {
            return price;
        }

        /// <summary>
        /// The state's texts; without a button text the button reads OK.
        /// </summary>
        protected virtual void FillText(UserReadGuard user, out string descriptionText, out string buttonText)
        {
            descriptionText = CurrentState.Text;
            buttonText = CurrentState.ButtonText ?? DialogHelper.FetchButtonTextByResult(DialogResult.Ok);
        }

        public virtual void OnOkClick()
        {
            ClosePopup();
            if (CurrentState.OnOkCallback != null)
                CurrentState.OnOkCallback();
            if (CurrentState.OnOkCallbackWithBool != null)
                CurrentState.OnOkCallbackWithBool(true);
        }

        public void OnClose()
        {
            ClosePopup();
            if (CurrentState.OnOkCallbackWithBool != null)
                CurrentState.OnOkCallbackWithBool(false);
        }
    }
}
