/*
 * Decides whether the black-market attack-and-defense boost offer should be shown to a user, and
 * how long that offer has left. The overloads chain together: the parameterless one opens a user
 * read guard, the user overload finds the offer group that lists this item in static data, and the
 * full overload makes the decision. The feature flag is checked again at each level, so any entry
 * point returns false when it is off. Both the check and the time-left calculation end the offer
 * early, at its end time minus the configured additional payment minutes.
 */
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class AttackDefenseBoostItemOfferHelper
    {
        private const BlackMarketItemId ItemBlackMarketTypeId = BlackMarketItemId.EffectUserAttackAndDefensePowerBonus50P7D;

        public static bool CheckIsOfferActive()
        {
            if (!AppModel.Settings.Features.BlackMarket.EffectAttackAndDefensePowerBonusEnabled)
                return false;

            // The guard is disposed as soon as the nested check returns, so user data is read only
            // inside this block.
            using (var user = AppModel.ReadUserOrUseCurrent())
                return CheckIsOfferActive(user);
        }


        public static bool CheckIsOfferActive(UserReadGuard user)
        {
            if (!AppModel.Settings.Features.BlackMarket.EffectAttackAndDefensePowerBonusEnabled)
                return false;

            // Takes the first offer group that lists this item; a missing offer list or no
            // matching group gives null, and the next call then returns false.
            var limit = StaticData.Current.GetBlackMarketOffers()?.FirstOrDefault(p => p.BlackMarketItemIds.Any(bi => bi == (int)ItemBlackMarketTypeId));

            return CheckIsOfferActive(user, limit);
        }

        public static bool CheckIsOfferActive(UserReadGuard user, PurchaseBlackMarketItemGroupLimit limit)
        {
            if (!AppModel.Settings.Features.BlackMarket.EffectAttackAndDefensePowerBonusEnabled)
                return false;
            
            
            var itemsCount = user.BlackMarket.GetItemsCount((int) ItemBlackMarketTypeId);
            var hasActiveBooster = user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserAttackAndDefensePowerBonus);
            
            var note = AppModel.UserNotes[user.Id];
            // Each condition must hold: the limit exists, the user's note level is at least the
            // limit level, and now is after From and before To minus AdditionalPaymentMinutes. The
            // user must also have bought fewer than TotalLimit items and have no boost effect
            // running. A null From or To gives false. Example: To 12:00 with 10 minutes means the
            // offer closes at 11:50.
            return limit != null
                   && limit.Level <= note.Level
                   && limit.From != null && AppModel.ServerTime.UtcNow > limit.From.Value
                   && (limit.To != null
                       && AppModel.ServerTime.UtcNow < limit.To.Value -
                       System.TimeSpan.FromMinutes(
                           AppModel.Settings.Features.AggressivePacks.AdditionalPaymentMinutes))
                   && itemsCount < limit.TotalLimit
                   && !hasActiveBooster;
        }


        public static System.TimeSpan? GetOfferLeftTime()
        {
            var limit = StaticData.Current.GetBlackMarketOffers()?.FirstOrDefault(p => p.BlackMarketItemIds.Any(bi => bi == (int)ItemBlackMarketTypeId));

            return GetOfferLeftTime(limit);
        }

        public static System.TimeSpan? GetOfferLeftTime(PurchaseBlackMarketItemGroupLimit limit)
        {
            // Returns null when there is no limit or no end time. The value turns negative once
            // the cutoff has passed. Example: To 12:00, 10 minutes, now 11:30 gives 20 minutes.
            return limit?.To == null 
                ? (System.TimeSpan?)null 
                : (limit.To.Value - System.TimeSpan.FromMinutes(AppModel.Settings.Features.AggressivePacks.AdditionalPaymentMinutes)) - AppModel.ServerTime.UtcNow;
        }
    }
}
