/*
 * Formats alliance territory, achievement bonuses and tactics bonuses for embassy views. Every
 * method is static and keeps no state. Territory values are normalised by rounding to two decimals
 * and then taking the ceiling. Percentage bonuses are computed as value times percent over 100,
 * then rounded. Strings come back empty when there is nothing positive to show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems
{
    public class AllianceInfoHelper
    {
        /// <summary>
        /// Example: 2500.2 rounds and ceils to 2501, which gives 2.501 thousands, rounded to 2.5.
        /// That is above 1, so the thousand label is used. A value of 800 stays 800 and uses the
        /// smaller label. Up to 1049 the thousands round to at most 1.0, so the full number is
        /// still printed. Numbers are formatted with the current culture.
        /// </summary>
        public static string GetAllianceOccupiedTerritoryString(double val)
        {
            double roundedArea = Math.Ceiling(Math.Round(val, 2));
            double thousands = Math.Round(roundedArea/1000, 1);
            return thousands > 1
                ? string.Format("{0} {1}", thousands, Localizer.Instance.Localize("controls-allianceRatingItem-towersAreaOverThousandSquare"))
                : string.Format("{0} {1}", roundedArea, Localizer.Instance.Localize("controls-allianceRatingItem-towersAreaLessThousandSquare"));
        }

        public static string GetUserPointsForTerrytoryString(UserReadGuard user)
        {
            // This is the same normalisation as the shared overload applies again; repeating it is
            // harmless because the value is already whole.
            double territory = Math.Ceiling(Math.Round(user.Alliance.Towers.OccupiedTeritoryPure, 2));
            return GetPointsForTerrytoryString(territory);
        }

        public static string GetPointsForTerrytoryString(double territory)
        {
            // Zero or negative territory yields an empty string, and digits use the invariant
            // culture.
            return territory > 0 ? Math.Ceiling(Math.Round(territory, 2)).ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        public static string GetBonusForAchievementsString(double territory, long allianceId)
        {
            double termsOfGivingBonus = AllianceAchievementHelper.GetRatingBonus(AppModel.AllianceNotes[allianceId].CompletedAchievementLevels);
            // Example: 500 territory with a 4 percent bonus gives 20; the string is only built
            // when both the percent and the result are positive.
            double territoryBonus = Math.Round((territory*termsOfGivingBonus)/100);
            if (termsOfGivingBonus > 0 && territoryBonus > 0)
                return Localizer.Instance.Localize("controls-allianceAchievementBonus-bonusForAllianceAchievements", territoryBonus, termsOfGivingBonus);
            else
                return string.Empty;
        }


        public static double GetBonusForTacticsEffects(UserReadGuard user, long allianceId, double influence)
        {
            var influenceBonus = user.Alliance.Tactics.GetActiveBonusesValueByType(allianceId, AllianceEffectBonusType.InfluencePoints);
            // Example: 300 influence with a 10 percent active bonus gives 30.
            return Math.Round(influence * influenceBonus / 100);
        }

        public static long ConvertAchievementInfluencePoints(double val)
        {
            // Example: 0.2 becomes 9.
            return (long)Math.Round(val*45);
        }

        public static string GetInfluenceForAchievementsString(List<AllianceAchievement> achievements)
        {
            // An empty list gives an empty string, while a null list throws from Any.
            if (!achievements.Any())
                return string.Empty;

            double result = 0;
            foreach (var ach in achievements)
            {
                // Achievements with an unknown type or level are skipped rather than failing the
                // whole sum, and a zero total also yields an empty string.
                var achievementType = StaticData.Current.AllianceData.AchievementTypes.FirstOrDefault(t => t.TypeId == ach.TypeId);
                if (achievementType == null)
                    continue;

                var info = achievementType.GetLevelInfo(ach.Level);
                if (info == null)
                    continue;

                result += ConvertAchievementInfluencePoints(info.BonusInfo.InfluencePoints);
            }

            return result > 0 ? result.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }
    }
}
