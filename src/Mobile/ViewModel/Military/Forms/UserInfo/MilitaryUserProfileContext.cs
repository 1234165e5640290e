/*
 * Profile view that shows, for each of four troop groups, the raw credit use and the group's
 * bonus, and works out a per-hour total after all bonuses. SetConsumptionByGroups computes and
 * stores that total. SetTotalConsumption then displays the stored value and ignores its own
 * argument. Refresh sets the weekly rating before the base refresh runs.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;

namespace Assets.Mobile.ViewModel.Military.Forms.UserInfo
{
    public class MilitaryUserProfileContext : UserProfileContext
    {
        /// <summary>
        /// Rounded total set by SetConsumptionByGroups. It stays zero until that method has run.
        /// </summary>
        private double _totalConsumptionByGroups;

        public readonly StringProperty CreditsConsumptionInfantry = new StringProperty();
        public readonly StringProperty CreditsConsumptionArmoured = new StringProperty();
        public readonly StringProperty CreditsConsumptionArtillery = new StringProperty();
        public readonly StringProperty CreditsConsumptionAir = new StringProperty();
        public readonly StringProperty BonusConsumptionInfantry = new StringProperty();
        public readonly StringProperty BonusConsumptionArmoured = new StringProperty();
        public readonly StringProperty BonusConsumptionArtillery = new StringProperty();
        public readonly StringProperty BonusConsumptionAir = new StringProperty();

        /// <summary>
        /// Rating block, which Refresh resets to the weekly period.
        /// </summary>
        public readonly UserRatingContext PersonalRating = new UserRatingContext();

        protected override void Refresh(UserReadGuard user)
        {
            // Resets the rating to this week before the base refresh.
            PersonalRating.Set(new UserRatingContext.State { RatingPeriod = RatingPeriod.ThisWeek });

            base.Refresh(user);
        }

        /// <summary>
        /// For each group, shows the negated group bonus as a percentage and the raw credit use,
        /// then applies the group bonus plus the common bonuses. Example: infantry uses 200, group
        /// bonus 10, common bonus 5. The screen shows "-10%" and 200, and infantry adds 200 - 200 *
        /// 15 / 100 = 170 to the total.
        /// </summary>
        protected override void SetConsumptionByGroups(UserReadGuard user, double moneyConsumptionBonus, double moneyConsumptionReduce)
        {
            var consumptionBonus = user.Troops.GetConsumptionBonusByGroups();

            // The money bonus and the reduction both count toward every group.
            var commonBonus = moneyConsumptionBonus + moneyConsumptionReduce;

            // A group with no entry in the bonus map counts as a zero bonus.
            var infantryBonus = !consumptionBonus.ContainsKey((int)TroopsGroupId.Infantry) ? 0 : consumptionBonus[(int)TroopsGroupId.Infantry];
            var armouredBonus = !consumptionBonus.ContainsKey((int)TroopsGroupId.Armoured) ? 0 : consumptionBonus[(int)TroopsGroupId.Armoured];
            var artilleryBonus = !consumptionBonus.ContainsKey((int)TroopsGroupId.Artillery) ? 0 : consumptionBonus[(int)TroopsGroupId.Artillery];
            var airBonus = !consumptionBonus.ContainsKey((int)TroopsGroupId.Aerospace) ? 0 : consumptionBonus[(int)TroopsGroupId.Aerospace];

            // Only the group bonus is shown here, negated and formatted for the current culture;
            // the common bonus is left out of the label.
            BonusConsumptionInfantry.Set($"{(-infantryBonus).ToString(Localizer.Instance.CurrentCulture)}%");
            BonusConsumptionArmoured.Set($"{(-armouredBonus).ToString(Localizer.Instance.CurrentCulture)}%");
            BonusConsumptionArtillery.Set($"{(-artilleryBonus).ToString(Localizer.Instance.CurrentCulture)}%");
            BonusConsumptionAir.Set($"{(-airBonus).ToString(Localizer.Instance.CurrentCulture)}%");

            var consumptionByGroupInfantry = GetConsumptionMoneyGroup(user, TroopsGroupId.Infantry);
            var consumptionByGroupArmoured = GetConsumptionMoneyGroup(user, TroopsGroupId.Armoured);
            var consumptionByGroupArtillery = GetConsumptionMoneyGroup(user, TroopsGroupId.Artillery);
            var consumptionByGroupAir = GetConsumptionMoneyGroup(user, TroopsGroupId.Aerospace);

            // Credits labels show consumption before any bonus is applied.
            CreditsConsumptionInfantry.Set(consumptionByGroupInfantry);
            CreditsConsumptionArmoured.Set(consumptionByGroupArmoured);
            CreditsConsumptionArtillery.Set(consumptionByGroupArtillery);
            CreditsConsumptionAir.Set(consumptionByGroupAir);

            // The common bonus is added only after the labels are set, so it affects the total and
            // not the shown percentages.
            infantryBonus += commonBonus;
            armouredBonus += commonBonus;
            artilleryBonus += commonBonus;
            airBonus += commonBonus;

            // Each bonus is a percentage cut: 100 brings that group to zero, and values above 100
            // make it negative.
            consumptionByGroupInfantry -= consumptionByGroupInfantry * infantryBonus / 100;
            consumptionByGroupArmoured -= consumptionByGroupArmoured * armouredBonus / 100;
            consumptionByGroupArtillery -= consumptionByGroupArtillery * artilleryBonus / 100;
            consumptionByGroupAir -= consumptionByGroupAir * airBonus / 100;


            // The four reduced amounts are summed and rounded to a whole number.
            _totalConsumptionByGroups = Math.Round(consumptionByGroupInfantry + consumptionByGroupArmoured +
                                                   consumptionByGroupArtillery + consumptionByGroupAir);
        }

        protected override void SetTotalConsumption(double moneyExps)
        {
            // moneyExps is ignored in favour of the total stored by SetConsumptionByGroups.
            MoneyExps.SetLocalizedValue(PerHour, _totalConsumptionByGroups);
        }

        private static double GetConsumptionMoneyGroup(UserReadGuard user, TroopsGroupId @group)
        {
            var consumptionByGroup = user.Troops.GetPureTroopsConsumption(group);

            // Uses the magnitude, so the later percentage cut shrinks the amount toward zero
            // whatever the sign of the stored money value.
            return Math.Abs(consumptionByGroup.Money);
        }
    }
}
