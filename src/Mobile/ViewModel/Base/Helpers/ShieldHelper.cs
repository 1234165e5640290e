/*
 * Maps black-market shield items to their effect types, icon background slots and localized
 * duration keys, and decides whether a user may apply a shield. The CanUseShield overloads all
 * reach the four-argument version. An item id gets its effect type from GetEffectType, and an
 * effect type gets a representative item id from EffectTypeToSomeBmId, so both routes end in the
 * same check of shop availability, owned items, novice protection and map state. GetActiveShield
 * reads the current user's own effects, while IsUnderShield reads another user's note at server
 * time.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class ShieldHelper
    {
        #region Methods...

        /// <summary>
        /// Picks an icon background slot. The 8H, 3D and 5D full-protection items share slot 0,
        /// one-day full protection uses 1, the one-day intelligence items use 2 and the three-day
        /// intelligence item uses 3. Unlisted ids also fall back to 0, so this value cannot tell
        /// them apart from full protection.
        /// </summary>
        public static int GetIconBgIndex(BlackMarketItemId id)
        {
            switch (id)
            {
                case BlackMarketItemId.EffectUserFullProtection8H:
                case BlackMarketItemId.EffectUserFullProtection8HBlack:
                case BlackMarketItemId.EffectUserFullProtection3D:
                case BlackMarketItemId.EffectUserFullProtection5D:
                    return 0;
                case BlackMarketItemId.EffectUserFullProtection1D:
                    return 1;
                case BlackMarketItemId.EffectUserProtectionIntelligence1D:
                case BlackMarketItemId.EffectUserProtectionIntelligence1DBlack:
                    return 2;
                case BlackMarketItemId.EffectUserProtectionIntelligence3D:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Folds every shield variant, including the durations and the Black copies, into one of
        /// the two shield effects. Non-shield items give None, which CanUseShield then matches
        /// against shop effect data.
        /// </summary>
        public static EffectTypeId GetEffectType(BlackMarketItemId id)
        {
            switch (id)
            {
                case BlackMarketItemId.EffectUserFullProtection8H:
                case BlackMarketItemId.EffectUserFullProtection8HBlack:
                case BlackMarketItemId.EffectUserFullProtection1D:
                case BlackMarketItemId.EffectUserFullProtection3D:
                case BlackMarketItemId.EffectUserFullProtection5D:
                    return EffectTypeId.UserFullProtection;
                case BlackMarketItemId.EffectUserProtectionIntelligence1D:
                case BlackMarketItemId.EffectUserProtectionIntelligence1DBlack:
                case BlackMarketItemId.EffectUserProtectionIntelligence3D:
                    return EffectTypeId.UserProtectionIntelligence;
                default:
                    return EffectTypeId.None;
            }
        }

        /// <summary>
        /// Returns a localization key, not displayed text. Ids without a case, the three- and
        /// five-day full-protection items among them, give an empty string, which callers have to
        /// handle.
        /// </summary>
        public static string GetTimeString(BlackMarketItemId id)
        {
            switch (id)
            {
                case BlackMarketItemId.EffectUserFullProtection8H:
                case BlackMarketItemId.EffectUserFullProtection8HBlack:
                    return "popups-shield-itemTime8H";
                case BlackMarketItemId.EffectUserFullProtection1D:
                case BlackMarketItemId.EffectUserProtectionIntelligence1D:
                case BlackMarketItemId.EffectUserProtectionIntelligence1DBlack:
                    return "popups-shield-itemTime1d";
                case BlackMarketItemId.EffectUserProtectionIntelligence3D:
                    return "popups-shield-itemTime3d";
                default:
                    return string.Empty;
            }
        }

        public static bool IsAggressiveOrder(TroopsOrderId orderId)
        {
            return orderId == TroopsOrderId.Attack || orderId == TroopsOrderId.Robbery || orderId == TroopsOrderId.Occupation;
        }

        public static bool IsAggressiveOrder(TroopsOrderId orderId, bool isRaidLocation)
        {
            // Because && binds tighter than ||, robbery counts only when the target is not a raid
            // location, while attack and occupation always count. For example, Robbery with
            // isRaidLocation true gives false.
            return orderId == TroopsOrderId.Attack || orderId == TroopsOrderId.Robbery && !isRaidLocation || orderId == TroopsOrderId.Occupation;
        }

        /// <summary>
        /// Swaps one shield kind for the other. Any other value, None included, throws
        /// InvalidOperationException, so callers must pass a shield type.
        /// </summary>
        public static EffectTypeId InvertShieldEffectType(EffectTypeId shieldEffectTypeId)
        {
            switch (shieldEffectTypeId)
            {
                case EffectTypeId.UserFullProtection:
                    return EffectTypeId.UserProtectionIntelligence;
                case EffectTypeId.UserProtectionIntelligence:
                    return EffectTypeId.UserFullProtection;
                default:
                    throw new InvalidOperationException("Unsupported type to invert");
            }
        }

        /// <summary>
        /// Treats all variants of one shield kind as interchangeable. Asking about any
        /// full-protection id checks all five full-protection items, so a user who owns only the 8H
        /// Black item gets true for a 5D query. Non-shield ids give false.
        /// </summary>
        public static bool IsUserHasOneSimilarItem(UserReadGuard user, BlackMarketItemId id)
        {
            switch (id)
            {
                case BlackMarketItemId.EffectUserFullProtection8H:
                case BlackMarketItemId.EffectUserFullProtection8HBlack:
                case BlackMarketItemId.EffectUserFullProtection1D:
                case BlackMarketItemId.EffectUserFullProtection3D:
                case BlackMarketItemId.EffectUserFullProtection5D:
                    return 
                        user.BlackMarket.HasItems((int)BlackMarketItemId.EffectUserFullProtection8H) ||
                        user.BlackMarket.HasItems((int)BlackMarketItemId.EffectUserFullProtection8HBlack) ||
                        user.BlackMarket.HasItems((int)BlackMarketItemId.EffectUserFullProtection1D) ||
                        user.BlackMarket.HasItems((int)BlackMarketItemId.EffectUserFullProtection3D) ||
                        user.BlackMarket.HasItems((int)BlackMarketItemId.EffectUserFullProtection5D);
                case BlackMarketItemId.EffectUserProtectionIntelligence1D:
                case BlackMarketItemId.EffectUserProtectionIntelligence1DBlack:
                case BlackMarketItemId.EffectUserProtectionIntelligence3D:
                    return 
                        user.BlackMarket.HasItems((int)BlackMarketItemId.EffectUserProtectionIntelligence1D) ||
                        user.BlackMarket.HasItems((int)BlackMarketItemId.EffectUserProtectionIntelligence1DBlack) ||
                        user.BlackMarket.HasItems((int)BlackMarketItemId.EffectUserProtectionIntelligence3D);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Picks the one-day item for each kind so that an effect type can go through the
        /// item-based checks. The exact id does not matter there, because IsUserHasOneSimilarItem
        /// accepts any variant of the same kind. Non-shield types throw.
        /// </summary>
        private static BlackMarketItemId EffectTypeToSomeBmId(EffectTypeId effectTypeId)
        {
            switch (effectTypeId)
            {
                case EffectTypeId.UserFullProtection:
                    return BlackMarketItemId.EffectUserFullProtection1D;
                case EffectTypeId.UserProtectionIntelligence:
                    return BlackMarketItemId.EffectUserProtectionIntelligence1D;
                default:
                    throw new InvalidOperationException("Not shield effect");
            }
        }

        /// <summary>
        /// Handles the unit context. It requires the feature flag, a unit owned by someone other
        /// than the current user, a non-null forward-moving state, and no full protection already
        /// active. The general check is then called with true, so novice protection does not block
        /// it here.
        /// </summary>
        public static bool CanUseFullShield(UserReadGuard user, Unit unit)
        {
            return
                AppModel.Settings.Features.FullProtectionEnabled &&
                unit.OwnerUserId != AppModel.UserId &&
                unit.StateMovingForward != null &&
                user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserFullProtection) == false &&
                CanUseFullShield(user, true);
        }

        public static bool CanUseFullShield(UserReadGuard user, bool canUseUnderNoviceProtection = false)
        {
            // Passing the one-day full-protection id means that owning any full-protection variant
            // satisfies the item check.
            return CanUseShield(user, BlackMarketItemId.EffectUserFullProtection1D, canUseUnderNoviceProtection);
        }

        public static bool CanUseShield(UserReadGuard user, EffectTypeId typeId, bool canUseUnderNoviceProtection = false)
        {
            // Throws through EffectTypeToSomeBmId when typeId is not a shield effect.
            return CanUseShield(user, typeId, EffectTypeToSomeBmId(typeId), canUseUnderNoviceProtection);
        }

        public static bool CanUseShield(UserReadGuard user, BlackMarketItemId id, bool canUseUnderNoviceProtection = false)
        {
            // A non-shield id maps to EffectTypeId.None and no owned-item match, so it can pass
            // only if the shop has a priced item whose effect type is None.
            return CanUseShield(user, GetEffectType(id), id, canUseUnderNoviceProtection);
        }

        public static bool CanUseShield(UserReadGuard user, EffectTypeId effectType, BlackMarketItemId id, bool canUseUnderNoviceProtection = false)
        {
            // True when the shop lists a priced effect item of this effect type. Items with null
            // EffectData are skipped.
            var isProtectionActiveInShop =
                BlackMarketItemsProvider.ItemsByType(BlackMarketItemTypeId.EffectItems).Any(
                    i => i.EffectData != null && i.EffectData.TypeId == effectType && i.HasPrice);

            var hasProtectionItem = IsUserHasOneSimilarItem(user, id);

            var userNote = AppModel.UserNotes[user.Id];
            // The shield must be buyable or already owned, novice protection must not block it
            // unless allowed, and the map state must be Active. For example, a novice user who
            // owns a shield still gets false when canUseUnderNoviceProtection is false.
            return
                (isProtectionActiveInShop || hasProtectionItem) &&
                (canUseUnderNoviceProtection || IsUserUnderNoviceProtection(user) == false) &&
                userNote.MapStateId == MapStateId.Active;
        }

        public static bool IsUserUnderNoviceProtection(UserReadGuard user)
        {
            return user.Experience.IsUserUnderNoviceProtection();
        }

        public static EffectTypeId GetActiveShield(UserReadGuard user)
        {
            // Full protection is checked first, so it is reported when both shields are active.
            if (user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserFullProtection))
                return EffectTypeId.UserFullProtection;
            if (user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserProtectionIntelligence))
                return EffectTypeId.UserProtectionIntelligence;
            return EffectTypeId.None;
        }

        public static bool IsUnderShield(long targetId, EffectTypeId shieldEffectTypeId)
        {
            var note = AppModel.UserNotes[targetId];
            return IsUnderShield(note, shieldEffectTypeId);
        }

        public static bool IsUnderShield(UserNote note, EffectTypeId shieldEffectTypeId)
        {
            // A missing note or effect list counts as not shielded rather than raising an error.
            if (note == null || note.EffectItems == null)
                return false;
            // Expiry is judged against server UTC time, not the device clock.
            return note.HasEffect(shieldEffectTypeId, AppModel.ServerTime.UtcNow);
        }

        public static string GetShieldItemDescriptionText(bool isFullProtect)
        {
            // The condition is negated: false selects the intelligence-protection description.
            return !isFullProtect ? Assets.Core.Model.Common.Localization.Localizer.Instance.Localize("forms-blackMarket-items-shield-intelligenceProtectionDescription")
            : Assets.Core.Model.Common.Localization.Localizer.Instance.Localize("forms-blackMarket-items-shield-fullProtectionDescription");
        }

        #endregion
    }
}
