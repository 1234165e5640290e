/*
 * One entry in the global event selector for a blue light event, showing points to the next step,
 * the bonus chest, the end time and a bank button. Set runs the base Set and then takes the bank
 * button's visibility from AdditionalParameter. Refresh runs on every normalization and on each
 * blue light state change. Refresh and GetExpirationTime both look up the event state by EventId,
 * which GetEventId takes from the Params.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class BlueLightItemContext : GlobalEventSelectorItemContext
    {
        /// <summary>
        /// Declared with new, hiding the base members of the same name, so bindings through this
        /// type see these two properties.
        /// </summary>
        public new readonly BoolProperty ShowBankButton = new BoolProperty(); 
        public new readonly IntProperty ChestType = new IntProperty();
        public readonly IntProperty BonusId = new IntProperty();
        public readonly StringProperty Value = new StringProperty();
        public readonly StringProperty SecondString = new StringProperty();

        public BlueLightItemContext()
        {
        }

        public override void Set(UserReadGuard user, GlobalEventSelectorItemContext.Params data)
        {
            base.Set(user, data);
            ShowBankButton.Set(data.AdditionalParameter);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable<BluelightState>(user.Bluelight.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var stateInfo = user.Bluelight.GetState(EventId);
            if (stateInfo == null)
            {
                // With no state for this event, every property keeps its previous value.
                return;
            }

            ExpirationTime = stateInfo.EndTime;
            Value.Set(Localizer.Instance.Localize("controls-bluelight-coins",
                                                  user.Bluelight.GetPointsToNextStep(stateInfo)));
            // ChestType is the bonus id offset by 12000. Example: bonus id 12003 gives 3.
            ChestType.Set((int)stateInfo.BonusId - 12000);
            BonusId.Set((int)stateInfo.BonusId);

            SecondString.Set(Localizer.Instance.Localize("controls-bluelight-receive"));
        }

        protected override DateTime? GetExpirationTime(UserReadGuard user)
        {
            var stateInfo = user.Bluelight.GetState(EventId);
            if(stateInfo == null)
            {
                // Missing state gives no expiration time.
                return null;
            }

            return stateInfo.EndTime;
        }

        protected override long? GetEventId(GlobalEventSelectorItemContext.Params data)
        {
            return data.EventId;
        }

        public void OnOpenBank()
        {
            AppViewModel.Forms.Open(FormType.BankForm);
        }
    }
}
