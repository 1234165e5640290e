/*
 * Static helpers that turn troop counts into display text, sort troop type ids into categories,
 * and compute support-group totals and a strategy bonus for view code. Every method is stateless,
 * works only on its arguments, and can be called in any order.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    using Core.Model.Gameplay;
    using System.Collections.Generic;
    using System.Linq;
    using Core.Model.Gameplay.Troops;
    using Core.Model.Gameplay.Common.SceneObjectTypes;
    using Core.Model.Gameplay.Static;
    using Core.Model.Common.Collections;
    using Core.ViewModel.Common.Misc;
    using Base.Controls;
    using System.Globalization;

    public static class TroopsItemHelper
    {
        /// <summary>
        /// Получить строчку выживших для юнитов
        /// </summary>
        public static string GetCountString(TroopsCount count)
        {
            // When neither count is known, the placeholder "???" is shown.
            if (count.TotalCount == null && count.LooseCount == null)
            {
                return "???";
            }

            // A known total with no loss figure is printed as a plain culture-invariant integer,
            // with no number formatting.
            if (count.TotalCount != null && count.LooseCount == null)
            {
                return count.TotalCount.Value.ToString(CultureInfo.InvariantCulture);
            }

            // From here the loss count is known; an unknown total shows as "??" after the slash.
            return string.Format(
                "{0}/{1}", 
                FormatHelper.FormatNumber(count.LooseCount.Value, 10000), 
                count.TotalCount == null ? "??" : FormatHelper.FormatNumber(count.TotalCount.Value, 10000));
        }

        /// <summary>
        /// Получить тип категории личного состава.
        /// </summary>
        /// <param name="typeId">Id юнита.</param>
        /// <returns>Категория юнита.</returns>
        public static TroopCategory GetTroopType(long typeId)
        {
            // The checks run in a fixed order, so a type that matches several predicates gets the
            // first match: strategy before mutant, mutant before red.
            var unitId = (TroopsTypeId)typeId;
            if (unitId.IsStrategyUnit())
            {
                return TroopCategory.Strategy;
            }

            if (unitId.IsMutant())
            {
                return TroopCategory.Mutant;
            }

            if (unitId.IsRed())
            {
                return TroopCategory.Red;
            }

            return TroopCategory.Regular;
        }

        /// <summary>
        /// Получить строчку выживших для юнитов или сквадов
        /// </summary>
        public static string GetAliveCountString(TroopsCount count)
        {
            if (count.TotalCount == null && count.LooseCount == null)
            {
                return "???";
            }

            // Losses without a known total cannot give survivors, so both sides of the fraction
            // stay unknown.
            if (count.TotalCount == null)
            {
                return "??/??";
            }

            if (count.LooseCount == null)
            {
                return count.TotalCount.Value.ToString(CultureInfo.InvariantCulture);
            }

            // Survivors are total minus losses: a total of 10 with 3 lost passes 7 and 10 to the
            // formatter.
            return string.Format(
                "{0}/{1}", 
                FormatHelper.FormatNumber(count.TotalCount.Value - count.LooseCount.Value, 10000), 
                FormatHelper.FormatNumber(count.TotalCount.Value, 10000));
        }

        /// <summary>
        /// Возвращает количество юнитов усиления
        /// </summary>
        /// <param name="realSupportGroup"> подсквад усиления</param>
        public static long GetSupportGroupCount(Dictionary<int, long> realSupportGroup)
        {
            // The unit counts of all entries are added up from a seed of 0; a null dictionary also
            // gives 0.
            return realSupportGroup != null ? realSupportGroup.Aggregate(0, (current, troop) => (int)(current + troop.Value)) : 0;
        }

        /// <summary>
        /// Возвращает процент бонуса (по параметру strategyUnitBonusPerGroup) для стратега состоящего в подсквадах усиления, 0 - не стратег
        /// </summary>
        /// <param name="user">городской юзер</param>
        /// <param name="realSupportGroup">состав юнитов группы поддержки</param>
        /// <param name="sot">тип юнита</param>
        /// <param name="maxBonus"> максимальный бонус </param>
        public static double GetStrategyBonus(UserReadGuard user, Dictionary<int, long> realSupportGroup, SceneObjectType sot, double maxBonus)
        {
            // A max bonus within double.Epsilon of zero, or a null or empty group, returns 0
            // without asking the user's troops. Otherwise maxBonus is used only as this gate, and
            // the value comes from GetStrategyCurrentBonus.
            return !(System.Math.Abs(maxBonus) < double.Epsilon) && !realSupportGroup.IsNullOrEmpty() ? user.Troops.GetStrategyCurrentBonus(sot, realSupportGroup) : 0;
        }
    }
}
