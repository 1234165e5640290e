/*
 * Read side of the alliance city technology state, combining the user's alliance data, the
 * alliance's game data, the bound city location and the user wrapper. Nearly every public member
 * first checks HasAlliance or HasAllianceCity and returns null, an empty list or 0 when the check
 * fails. Technologies are looked up by type, and the city's own entry wins over one from the
 * user's buying data. Troop, speed and influence bonuses add up level infos over all city
 * technologies, with each level capped by the city level. The consumption bonus comes from one
 * history item, chosen by the last processed date. Initialize and Clear set and reset the alliance
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Alliances.Cities
{
    public abstract class AllianceCityTechnologyWrapperReadonly : BaseAllianceWrapper
    {
        protected Location AllianceCity;
        protected AllianceGameData Alliance;
        protected UserAllianceData UserAllianceData;
        protected readonly UserWrapper User;

        /// <summary>
        /// Set only by the writable subclass and read by GetEffectiveLevels; it is null until the
        /// subclass assigns it.
        /// </summary>
        protected List<EffectiveTechnologyLevelHistoryItem> EffectiveLevelsHistory;

        public readonly UserEvent OnChanged = new UserEvent("AllianceCity.Technologies.OnChanged");

        public AllianceCityTechnologyWrapperReadonly(User user, UserWrapper userWrapper)
        {
            UserAllianceData = user.GameData.AllianceData.MustBeUpdatable();
            User = userWrapper;
        }

        protected override void Initialize(Alliances.Data.Alliance alliance)
        {
            base.Initialize(alliance);

            Alliance = alliance.GameData.MustBeUpdatable();
        }

        /// <summary>
        /// Only Alliance is reset. AllianceCity stays bound, but HasAlliance now fails, so every
        /// guarded member returns its empty result.
        /// </summary>
        protected override void Clear()
        {
            base.Clear();

            Alliance = null;
        }

        protected bool HasAlliance => UserAllianceData.AllianceId != null && Alliance != null;

        /// <summary>
        /// Requires an alliance, an alliance city id in that alliance's data, and a bound location
        /// flagged as an alliance city. The bound location's id is not compared with that alliance
        /// city id.
        /// </summary>
        protected bool HasAllianceCity
        {
            get
            {
                if (!HasAlliance) return false;
                if (Alliance.AllianceCityData?.AllianceCityId == null) return false;

                if (AllianceCity == null || !AllianceCity.IsAllianceCity) return false;

                return true;
            }
        }

        /// <summary>
        /// Returns 0 without an alliance. The shown callers read it only after HasAllianceCity has
        /// passed, so AllianceCity is set when it is read.
        /// </summary>
        protected int Level
        {
            get
            {
                if (!HasAlliance) return 0;

                return AllianceCity.GameData.AllianceCityData.Level;
            }
        }

        public DateTime? LastHistoryProcessedDate => HasAlliance ? UserAllianceData.LastHistoryProcessedDate : null;

        /// <summary>
        /// Returns null without an alliance city or a technology list. If the city has no entry of
        /// the type, it returns the user's buying entry for the matching static type, which may
        /// itself be null and is not added to the city.
        /// </summary>
        public AllianceCityTechnology this[int typeId]
        {
            get
            {
                if (!HasAllianceCity) return null;

                CityTechnologyData technologyData = AllianceCity.GameData.AllianceCityData.TechnologyData;
                if (technologyData?.Technologies == null) return null;

                AllianceCityTechnology ownTech = technologyData.Technologies.FirstOrDefault(t => t.TypeId == typeId);

                if (ownTech == null && User.Buying != null)
                {
                    AllianceCityTechnology allianceTechBuying = User.Buying
                        .GetAllianceTechBuying(StaticData.Current.AllianceCityData.GetTechnologyType(typeId));
                    return allianceTechBuying;
                }

                return ownTech;
            }
        }

        /// <summary>
        /// When a list exists, this returns the stored list itself, not a copy. The empty results
        /// are fresh lists that are not stored.
        /// </summary>
        public List<AllianceCityTechnology> Technologies
        {
            get
            {
                if (!HasAllianceCity)
                {
                    return new List<AllianceCityTechnology>();
                }

                CityTechnologyData technologyData = AllianceCity.GameData.AllianceCityData.TechnologyData;
                return technologyData?.Technologies ?? new List<AllianceCityTechnology>();
            }
        }

        /// <summary>
        /// Returns a filtered copy holding the entries whose construction is in progress.
        /// </summary>
        public List<AllianceCityTechnology> ResearchingTechnologies
        {
            get
            {
                if (!HasAllianceCity)
                {
                    return new List<AllianceCityTechnology>();
                }

                CityTechnologyData technologyData = AllianceCity.GameData.AllianceCityData.TechnologyData;
                return technologyData?.Technologies?.Where(t => t.ConstructionObjInfo.IsInProgress).ToList() ??
                       new List<AllianceCityTechnology>();
            }
        }

        public List<EffectiveTechnologyLevelHistoryItem> LevelsHistory
        {
            get
            {
                if (!HasAllianceCity) return new List<EffectiveTechnologyLevelHistoryItem>();

                CityTechnologyData technologyData = AllianceCity.GameData.AllianceCityData.TechnologyData;
                return technologyData?.EffectiveTechnologyLevelsHistory ??
                    new List<EffectiveTechnologyLevelHistoryItem>();
            }
        }

        /// <summary>
        /// Compares only the current level, so an entry upgrading from level 2 to 3 still counts as
        /// active for level 2. Entries from the buying lookup count too.
        /// </summary>
        public bool HasActiveTechnology(int typeId, int level = 1)
        {
            AllianceCityTechnology tech = this[typeId];

            if (tech == null || tech.ConstructionObjInfo.Level < level) return false;

            return true;
        }

        /// <summary>
        /// Whether the city can research the technology up to the level now. currentLevel is the
        /// level it has (0 for none); the level's required technologies must be active.
        /// </summary>
        public TechnologyResearchableStates CheckIfTechnologyResearchable(AllianceCityTechnologyType type, int level, out int currentLevel)
        {
            AllianceCityTechnology tech = this[type.Id];
            currentLevel = tech == null ? 0 : tech.ConstructionObjInfo.Level;

            // This check runs before the in-progress one, so a technology already at or above the
            // requested level reports AlreadyResearched even while it is upgrading.
            if (currentLevel >= level)
                return TechnologyResearchableStates.AlreadyResearched;

            if (tech != null && tech.ConstructionObjInfo.IsInProgress)
                return TechnologyResearchableStates.InProgress;

            // The level infos are indexed from 0, so level 2 reads LevelInfos[1].
            AllianceCityTechnologyLevelInfo levelInfo = type.GetLevelInfo(level - 1);
            if (levelInfo == null)
                return TechnologyResearchableStates.NoSuchLevel;

            // Only the requested level's requirements are checked. Asking for level 3 from level 1
            // never looks at level 2's requirements.
            if (levelInfo.RequiredCityTechnologies != null &&
                levelInfo.RequiredCityTechnologies.Any(req => !HasActiveTechnology(req.TypeId, req.Level)))
                return TechnologyResearchableStates.RequirementsMissing;

            return TechnologyResearchableStates.Researchable;
        }

        /// <summary>
        /// Returns the first item in list order whose Date is on or after the given date, and null
        /// when the date or the list is null. For items dated day 1, 5 and 9 and a date of day 4,
        /// the day 5 item is returned. The list keeps append order from AddNewLevels.
        /// </summary>
        protected EffectiveTechnologyLevelHistoryItem GetEffectiveLevels(DateTime? lastProcessedDate)
        {
            return EffectiveLevelsHistory
                ?.FirstOrDefault(l => lastProcessedDate != null && l.Date >= lastProcessedDate);
        }

        /// <summary>
        /// Adds bonusFunc over every city technology whose capped level info affects the troop's
        /// group. Trial members and non-troop types get 0.
        /// </summary>
        protected double GetTroopsBonusBase(SceneObjectType troopsType,
            Func<AllianceCityTechnologyLevelInfo, double> bonusFunc)
        {
            if (!HasAllianceCity) return 0;

            if (!troopsType.IsTroop) return 0;
            if (User.Alliance.UserIsTrial) return 0;

            if (AllianceCity.GameData.AllianceCityData.TechnologyData?.Technologies == null) return 0;
            if (Technologies.Count == 0) return 0;

            double result = 0;
            int troopsGroupId = (int)troopsType.TroopsInfo.GroupId;

            foreach (AllianceCityTechnology technology in Technologies)
            {
                // The city level caps each technology's level. With city level 2 and a technology
                // at level 4, the index is min(1, 3) = 1, the level 2 info.
                int levelInfoNum = Math.Min(Level - 1, technology.ConstructionObjInfo.Level - 1);
                AllianceCityTechnologyLevelInfo levelInfo = technology.Type.GetLevelInfo(levelInfoNum);
                if (levelInfo == null) continue;

                if (levelInfo.AffectedTroopsGroupIds == null) continue;

                if (!levelInfo.AffectedTroopsGroupIds.Contains(troopsGroupId)) continue;

                result += bonusFunc.Invoke(levelInfo);
            }

            return result;
        }

        public double GetAttackBonuses(SceneObjectType troopsType)
        {
            return GetTroopsBonusBase(troopsType, levelInfo => levelInfo.TroopsAttackBonusPercent);
        }

        public double GetDefenceBonus(SceneObjectType troopsType)
        {
            return GetTroopsBonusBase(troopsType, levelInfo => levelInfo.TroopsDefenceBonusPercent);
        }

        /// <summary>
        /// Unlike the troop bonuses, this applies to every troop group. Only positive speed bonuses
        /// are added, using the same city-level cap.
        /// </summary>
        public double GetSpeedBonusPercent()
        {
            if (!HasAllianceCity) return 0;
            if (User.Alliance.UserIsTrial) return 0;
            if (Technologies.Count == 0) return 0;

            double result = 0;
            foreach (AllianceCityTechnology technology in Technologies)
            {
                int levelInfoNum = Math.Min(Level - 1, technology.ConstructionObjInfo.Level - 1);
                AllianceCityTechnologyLevelInfo levelInfo = technology.Type.GetLevelInfo(levelInfoNum);
                if (levelInfo == null) continue;

                if (levelInfo.TroopsMovementSpeedBonusPercent > 0)
                {
                    result += levelInfo.TroopsMovementSpeedBonusPercent;
                }
            }

            return result;
        }

        public double GetResourcesConsumptionBonusPercent()
        {
            // Also requires the user's alliance membership to be active. The value comes from one
            // history item chosen by LastHistoryProcessedDate, not from the current technology
            // levels.
            if (!HasAlliance || !User.Alliance.IsActive) return 0;
            if (!HasAllianceCity) return 0;
            if (User.Alliance.UserIsTrial) return 0;

            DateTime? lastProcessedDate = LastHistoryProcessedDate;
            var effectiveLevels = GetEffectiveLevels(lastProcessedDate);

            return effectiveLevels?.GetConsumptionBonus() ?? 0;
        }

        /// <summary>
        /// Adds InfluenceBonus from every technology's capped level info. Unlike the other bonuses,
        /// trial members are not excluded.
        /// </summary>
        public double GetTechnInfluencePercents()
        {
            if (!HasAllianceCity) return 0;
            if (Technologies.Count == 0) return 0;

            double result = 0;
            foreach (AllianceCityTechnology technology in Technologies)
            {
                int levelInfoNum = Math.Min(technology.ConstructionObjInfo.Level - 1, Level - 1);
                AllianceCityTechnologyLevelInfo levelInfo = technology.Type.GetLevelInfo(levelInfoNum);
                if (levelInfo == null) continue;

                result += levelInfo.InfluenceBonus;
            }

            return result;
        }
    }
}
