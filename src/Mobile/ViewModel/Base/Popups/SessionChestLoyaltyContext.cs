/*
 * Runs the session chest popup, counting down to the next chest and then showing its reward.
 * Refresh compares the chest finish time with the user's normalized time. While time remains it
 * shows the countdown and turns on normalized updates, and RefreshOnNormalized then ticks until
 * the timer reaches zero. After that an existing reward goes straight to SetPrize; otherwise
 * CalculateRewardCmd runs and SetPrize reads the user again on success. StateProperty carries the
 * State value as an int for the view, and the buttons claim the reward or close the popup.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.SessionChest;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class SessionChestLoyaltyContext : PopupContextRefreshable<SessionChestLoyaltyContext>
    {
        /// <summary>
        /// Stored in StateProperty as its int value: Waiting is 0 and Finished is 1.
        /// </summary>
        public enum State
        {
            Waiting,
            Finished
        }
        /// <summary>
        /// These flags stop a second claim or calculation from starting while one is running; each
        /// is cleared in its command's IfFinished handler.
        /// </summary>
        private bool _claimingRewardInProgress;
        private bool _gettingPriseInProgress;


        public readonly StringProperty TimeForPresent = new StringProperty();
        public readonly BoolProperty IsLoading      = new BoolProperty();
        public readonly VariableContext<TrophyItemSessionLoyaltyContext> Gift = new VariableContext<TrophyItemSessionLoyaltyContext>(null);
        public readonly IntProperty StateProperty = new IntProperty();
        public readonly StringProperty GiftExplanation = new StringProperty();
        public readonly BoolProperty ResourcesPackageIconShow = new BoolProperty();

        public SessionChestLoyaltyContext()
        {
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Example: a finish time 90 seconds after the normalized time gives 90 seconds left,
            // so the Waiting branch runs; zero or less falls through to the reward.
            var timeForPrize = user.SessionChest.NextChestFinishTime - user.Normalization.Time;
            if (timeForPrize.TotalSeconds > 0)
            {
                var prizeTimerString = FormatHelper.GetDateTimeString(timeForPrize, DateFormatModes.ThreeValues, false, false, false, false);
                TimeForPresent.Set(prizeTimerString);
                // Turns on RefreshOnNormalized calls so the countdown text keeps updating.
                Subscriber.EnableOnNormalized(user);
                StateProperty.Set((int) State.Waiting);
                return;
            }

            if (user.SessionChest.AvailableChestReward != null)
            {
                SetPrize(user);
                return;
            }
            GetPrize();
        }

        private void ClaimReward()
        {
            if (_claimingRewardInProgress)
                return;
            _claimingRewardInProgress = true;
            var claimReward = new ClaimSessionChestRewardCmd();
            // Success closes the popup; otherwise only the guard is reset and the popup stays
            // open.
            claimReward.IfOk((cmd) =>
            {
                OnClose();
            }).IfFinished((cmd) =>
            {
                _claimingRewardInProgress = false;
            }).Execute();
        }

        private void GetPrize()
        {
            if (_gettingPriseInProgress)
                return;
            _gettingPriseInProgress = true;
            var calculateReward = new CalculateRewardCmd();

            // IsLoading is shown while the command runs and is cleared together with the guard
            // flag.
            calculateReward.IfStarting((cmd) =>
            {
                IsLoading.Set(true);
            }).IfFinished((cmd) =>
            {
                IsLoading.Set(false);
                _gettingPriseInProgress = false;
            }).IfOk((cmd) =>
            {
                // The reward is read from a new user read guard, which is disposed right after
                // SetPrize.
                using (var user = AppModel.ReadUser())
                    SetPrize(user);
            }).Execute();
        }

        protected virtual void SetPrize(UserReadGuard user)
        {
            var reward = user.SessionChest.AvailableChestReward;
            var timeCollect = user.SessionChest.NextChestFinishTime;
            var timeNow = user.Normalization.Time;
            // Nothing is shown without a reward or before the finish time, so an early call cannot
            // display a prize.
            if (reward == null || timeCollect > timeNow)
                return;

            // When there are several resource kinds, they are summed up in one line (uranium,
            // titanite, money, each rounded with Math.Round) and the package icon is shown.
            if (reward.Resources != null && reward.Resources.MoreThenOneResource())
            {
                ResourcesPackageIconShow.Set(true);
                var moneyInfo = string.Format(Localizer.Instance.Localize("controls-trophyItem-resourceInfo"), Localizer.Instance.Localize("forms-radar-resourceType-money"), Math.Round(reward.Resources.Money));
                var uraniumInfo = string.Format(Localizer.Instance.Localize("controls-trophyItem-resourceInfo"), Localizer.Instance.Localize("forms-radar-resourceType-uranium"), Math.Round(reward.Resources.Uranium));
                var titaniteInfo = string.Format(Localizer.Instance.Localize("controls-trophyItem-resourceInfo"), Localizer.Instance.Localize("forms-radar-resourceType-titanite"), Math.Round(reward.Resources.Titanite));
                GiftExplanation.Set($"{uraniumInfo}, {titaniteInfo}, {moneyInfo}");
                StateProperty.Set((int) State.Finished);
                return;
            }

            // Only the first trophy of the reward is displayed; an empty result leaves the popup
            // unchanged.
            var prize = TrophiesHelper.GetTrophyItemContexts(user, reward).FirstOrDefault();
            if (prize == null)
                return;
            var prizeCtx = new TrophyItemSessionLoyaltyContext();
            prizeCtx.Set(user, prize);
            // Skill points use the localized points text with their value, boosts use the item
            // description, and every other prize uses its info text.
            if (prize.Trophy == Trophies.Types.SkillPoints)
                GiftExplanation.SetLocalizedValue("forms-obelisk-points", prize.DoubleValue);
               
            else if (prizeCtx.ResourceBoostType.Value != 0 || prizeCtx.TimeBoostType.Value != 0)
                GiftExplanation.Set(prizeCtx.Description);
            else
                GiftExplanation.Set(prizeCtx.Info);
            
            Gift.SetValue(prizeCtx);
            StateProperty.Set((int)State.Finished);
            // A single gift item is shown, so the resource package icon is hidden.
            ResourcesPackageIconShow.Set(false);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            var timeLeft = user.SessionChest.NextChestFinishTime - user.Normalization.Time;
            // At zero or below, the prize is shown or calculated, normalized updates stop and the
            // countdown text is cleared.
            if (timeLeft.TotalSeconds <= 0)
            {
                if (user.SessionChest.AvailableChestReward != null)
                    SetPrize(user);
                else
                    GetPrize();
                Subscriber.DisableOnNormalized();
                StateProperty.Set((int)State.Finished);
                TimeForPresent.Set(string.Empty);
                return;
            }

            // While time remains, only the countdown text changes, formatted the same way as in
            // Refresh.
            TimeForPresent.Set(FormatHelper.GetDateTimeString(timeLeft, DateFormatModes.ThreeValues, false, false, false, false));
        }

        protected void ButtonOkOnClick()
        {
            OnClose();
        }

        protected void ButtonGetOnClick()
        {
            ClaimReward();
        }

        protected void OnClose()
        {
            // Closes by popup type, which both the Ok button and a successful claim rely on.
            AppViewModel.Popups.Close(PopupType.SessionChestLoyaltyPopup);
        }
    }
}
