/*
 * Turns a group of units, or counts of troops by type, into attack, defense, intelligence, count
 * and power values for display, as numbers and as text. The overloads that take units or filter
 * settings each turn their input into a dictionary of counts by type and pass it to the dictionary
 * overload, which does all the work. That overload gets totals from a helper, rounds them to whole
 * numbers, and formats the text fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

#pragma warning disable 109

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo
{
    public class TroopsInfoParametersContext : SimpleContext
    {
        public readonly LongProperty Attack = new LongProperty();
        public readonly LongProperty Defense = new LongProperty();
        public readonly LongProperty Intelligence = new LongProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly LongProperty TroopsAmount = new LongProperty();
        public readonly StringProperty TotalPower = new StringProperty();
        public readonly StringProperty AttackString = new StringProperty();
        public readonly StringProperty DefenseString = new StringProperty();
        public readonly StringProperty IntelligenceString = new StringProperty();

        public void Set(UserReadGuard user, IEnumerable<Unit> units, TroopsFilterCategories troopsPlaceType,
            TroopsOwnerType ownerType)
        {
            // With null units nothing is set, so the properties keep their earlier values.
            if (units == null) return;
            var troops = TroopsHelper.UnitsToTroops(units);
            // If the conversion gives no troops, a null dictionary is passed on.
            var unitsCount = troops?.CountByType;
            Set(user, unitsCount, troopsPlaceType, ownerType);
        }

        public void Set(UserReadGuard user, TroopsFilterCategories troopsPlaceType,
            TroopsFilterHelper.FilterSettings filterSettings, TroopsOwnerType ownerType)
        {
            var troops =
                TroopsFilterHelper.GetFilteredTroops(user, troopsPlaceType, filterSettings);

            Set(user, troops, troopsPlaceType, ownerType);
        }

        public void Set(UserReadGuard user, Dictionary<int, long> troops, TroopsFilterCategories troopsPlaceType,
            TroopsOwnerType ownerType, UserRef<Location> emitterRef = default(UserRef<Location>))
        {
            // Only Own counts as owned troops for the helper. If the helper returns null, a
            // freshly built TroopsInfo is used instead.
            var troopsInfo =
                TroopsParametersHelper.GetTroopsInfo(user, troops, troopsPlaceType, ownerType == TroopsOwnerType.Own,
                    emitterRef) ?? new TroopsParametersHelper.TroopsInfo();
            // AwayFromZero rounds 2.5 to 3 and -2.5 to -3, where the default banker's rounding
            // would give 2 and -2.
            var attackValue = (long) Math.Round(troopsInfo.Attack, MidpointRounding.AwayFromZero);
            var defenceValue = (long) Math.Round(troopsInfo.Defence, MidpointRounding.AwayFromZero);
            var intelligenceValue = (long) Math.Round(troopsInfo.Intelligence, MidpointRounding.AwayFromZero);

            Attack.Set(attackValue);
            Defense.Set(defenceValue);
            Intelligence.Set(intelligenceValue);
            TroopsAmount.Set(troopsInfo.Count);

            var possibleMaxPower = TroopsHelper.GetMaxHideTroopsPower(user);
            var userPower = user.Troops.GetPureTroopsPower(troops, false);
            // Empty when there is no maximum. Otherwise the power is rounded up and shown over the
            // maximum, so a power of 12.2 with a maximum of 50 gives "13/50".
            TotalPower.Set(!possibleMaxPower.HasValue ? string.Empty : $"{Math.Ceiling(userPower)}/{possibleMaxPower.Value}");
            // A rounded value of zero shows as an empty string instead of a formatted 0.
            AttackString.Set(attackValue == 0 ? string.Empty : FormatHelper.FormatNumber(attackValue, 1000));
            DefenseString.Set(defenceValue == 0 ? string.Empty : FormatHelper.FormatNumber(defenceValue, 1000));
            IntelligenceString.Set(intelligenceValue == 0 ? string.Empty : FormatHelper.FormatNumber(intelligenceValue, 1000));
		}
	}
}
