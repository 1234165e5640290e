/*
 * Shows how long gift code entry stays blocked after incorrect use. The remaining time is
 * user.Gifts.BlockedTo minus the server's current UTC time. It is computed on Initialize and again
 * on each normalized refresh, which Subscribe enables. The popup closes itself once the block has
 * no time left or BlockedTo has no value.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using IDeadlineState = Assets.Core.ViewModel.Common.Navigation.IDeadlineState;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class IncorrectUsageGiftCodePopupContext : CloseByTimerPopupContextRefreshable<IncorrectUsageGiftCodePopupContext.State>
    {
        public class State : IDeadlineState
        {
            public DateTime? Deadline { get; set; }
        }

        public readonly StringProperty TimeToNextTry=new StringProperty();

        protected override void Initialize(UserReadGuard user)
        {
            SetTime(user);
        }

        /// <summary>
        /// Turns on normalized refreshes so RefreshOnNormalized keeps recomputing the countdown
        /// while the popup is open.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SetTime(user);
        }

        public override void ClosePopup()
        {
            Close(true);
        }

        /// <summary>
        /// Subtracting from a nullable BlockedTo gives a nullable span, so the null check covers
        /// "no block set". A span of zero or less also closes the popup. Example: a block ending 90
        /// minutes from server time shows 1h 30m, formatted without seconds.
        /// </summary>
        public void SetTime(UserReadGuard user)
        {
            var remainTime = user.Gifts.BlockedTo - AppModel.ServerTime.UtcNow;

            if (remainTime == null || !(remainTime.Value.TotalSeconds > 0))
            {
                ClosePopup();
                return;
            }
            TimeToNextTry.Set(FormatHelper.GetDateTimeString(remainTime.Value, DateFormatModes.WithoutSeconds));
        }
    }
}
