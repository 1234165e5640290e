/*
 * Records the effective technology levels at a given date and turns them into summed bonuses using
 * the static level definitions. GetTechBonus sums a field chosen by the caller across all levels.
 * The consumption and influence getters compute their sum once and keep it, so later changes to
 * Levels do not show up in their results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class EffectiveTechnologyLevelHistoryItem
    {
        public EffectiveTechnologyLevelHistoryItem(DateTime date, List<EffectiveTechnologyLevel> levels)
        {
            this.Date = date;
            this.Levels = levels;
        }

        [JsonAttribute("d")]
        public DateTime Date;
        
        [JsonAttribute("l")]
        public List<EffectiveTechnologyLevel> Levels;

        public double GetTechBonus(Func<AllianceCityTechnologyLevelInfo, double> bonusFunc)
        {
            if (this.Levels == null || this.Levels.Count == 0)
                return 0;
            // Level is 1-based against LevelInfos: Level 3 reads LevelInfos[2], and Level 0 adds
            // nothing. For levels {A:2, B:0}, only A's second level info contributes.
            return this.Levels.Sum(l =>
                l.Level > 0
                    ? bonusFunc(StaticData.Current.AllianceCityData.GetTechnologyType(l.TypeId).LevelInfos[l.Level - 1])
                    : 0);
        }

        /// <summary>
        /// JsonSkip keeps this cache out of serialized data, so a reloaded item recomputes the
        /// value on its first call.
        /// </summary>
        [JsonSkip]
        private double? _consumptionBonus;

        public double GetConsumptionBonus()
        {
            if (_consumptionBonus == null)
            {
                _consumptionBonus =
                    GetTechBonus(levelInfo => levelInfo.TroopsResourcesConsumptionBonusPercent);
            }
            return _consumptionBonus.Value;
        }

        [JsonSkip] 
        private double? _influenceBonusPercents;

        public double GetInfluenceBonusPercents()
        {
            if (_influenceBonusPercents == null)
            {
                _influenceBonusPercents =
                    GetTechBonus(levelInfo => levelInfo.InfluenceBonus);
            }
            return _influenceBonusPercents.Value;
        }
    }
}
