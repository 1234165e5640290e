/*
 * Adds a countdown to a trigger promotion. On every refresh and normalized update, it stores the
 * time left until the promotion's client-side end and formats it as text.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Payments;
using Assets.Core.Model.Gameplay.Triggers;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
    public class MainSceneOfferInfoContext : BaseOfferInfoContext
    {
        public readonly StringProperty TimeTillActive = new StringProperty();

        /// <summary>
        /// Last computed remaining time; only SetOfferTimer sets it.
        /// </summary>
        public TimeSpan TimeLeft { get; private set; }

        protected override void RefreshImpl(UserReadGuard user, UserTriggerPromotion promotion)
        {
            SetOfferTimer(promotion);
        }

        protected override void RefreshOnNormalizedImpl(UserReadGuard user, UserTriggerPromotion promotion)
        {
            SetOfferTimer(promotion);
        }

        protected void SetOfferTimer(UserTriggerPromotion promotion)
        {
            // Time left is the promotion's end minus the server's current UTC time. An end 90
            // minutes ahead gives 90 minutes; once the end has passed, the value is negative.
            TimeLeft = promotion.ValidTillClient - AppModel.ServerTime.UtcNow;
            TimeTillActive.Set(FormatHelper.GetDateTimeString(TimeLeft, DateFormatModes.ThreeValues, false, false, false, false));
        }
    }
}
