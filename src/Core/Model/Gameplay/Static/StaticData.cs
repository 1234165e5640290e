/*
 * Holds the whole static data set read from short JSON keys and exposes it through the static
 * Current instance. The static lookups read Current's private dictionaries, which only Cache
 * fills, so SetCurrent must install a set before those lookups are used. Cache indexes object
 * types by id, pairs technologies with the drawings they require, lists the levels that user
 * levels unlock, inverts skill requirements, then has several parts build their own caches.
 * Dependency queries walk every object type through GetRequired, which flattens type-wide and
 * per-level requirements into (level, requirement) pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Wisdom.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Static
{
    /// <summary>
    /// The game's static data as the server sends it at sign-in: the object types and the
    /// figures of every feature. Current is the set in use; SetCurrent installs a set and builds
    /// the lookups of its parts.
    /// </summary>
    public class StaticData
    {
        #region Parts

        /// <summary>
        /// Every object-type lookup and dependency scan reads this list. Cache replaces a null list
        /// with an empty one so those loops can run.
        /// </summary>
        [Json("t")] public List<SceneObjectType> SceneObjectTypes;
        [Json("ach")] public StaticAchievementData AchievementData;
        [Json("ac")] public StaticAllianceCityData AllianceCityData;
        [Json("al")] public StaticAllianceData AllianceData;
        [Json("av")] public List<AvatarInfo> AvatarInfosData;
        [Json("bm")] public StaticBlackMarketData BlackMarketData;
        [Json("bo")] public List<PurchaseBlackMarketItemGroupLimit> BlackMarketOffers;
        [Json("ch")] public StaticCharacterData CharacterData;
        [Json("co")] public StaticConstructionData ConstructionData;
        [Json("dq")] public StaticDailyQuestData DailyQuestData;
        [Json("da")] public StaticDragonAbilitiesData DragonAbilitiesData;
        [Json("es")] public StaticExternalSlotsData ExternalSlotsData;
        [Json("in")] public StaticInventoryData InventoryData;
        [Json("ku")] public StaticKnownUsersData KnownUsersData;
        [Json("lp")] public StaticLoyalityProgramData LoyaltyProgramData;
        [Json("mi")] public StaticMineData MineData;
        [Json("nd")] public StaticNotificationData NotificationData;
        [Json("qd")] public StaticQuestData QuestData;
        [Json("rs")] public List<RaidLocationStoryType> RaidLocationStoryTypes;
        [Json("rt")] public List<RaidLocationType> RaidLocationTypes;
        [Json("rc")] public StaticResourcesConversionData ResourcesConversionData;
        [Json("re")] public StaticResurrectionData ResurrectionData;
        [Json("rk")] public List<ResourcesKitLimit> ResourcesKitsLimits;
        [Json("mb")] public List<ResourceMiningBoostType> ResourceMiningBoostTypes;
        [Json("ss")] public List<SectorSkinType> SectorSkinTypes;
        [Json("sk")] public StaticSkillData SkillData;
        [Json("st")] public List<TreeElement> SkillTreeData;
        [Json("sl")] public StaticSlotData SlotData;
        [Json("sx")] public List<SlotExtensionPrice> SlotExtensionPrices;
        [Json("tt")] public List<TreeElement> TechnologyTreeData;
        [Json("tg")] public Dictionary<int, List<TreeElement>> TechnologiesByTree;
        [Json("tw")] public StaticTowerData TowerData;
        [Json("tb")] public Dictionary<int, List<int>> TroopsTypeIdToBuildingTypeIds;
        [Json("tu")] public Dictionary<int, int> TroopsUpgradeTechnologiesIds;
        [Json("ul")] public StaticUserLevelData UserLevelData;
        [Json("vp")] public StaticVipData VipData;
        [Json("wr")] public List<UserPrize> WeeklyRatingPrizes;
        [Json("ws")] public StaticWisdomSkillsData WisdomSkillsData;

        #endregion

        #region Figures

        [Json("as")] public double AdditionalStorage;
        [Json("bw")] public double BankAndWarehousePriceAndTimeCoef;
        [Json("bl")] public double[] BluelightCurrencies2;
        [Json("br")] public bool BonusReducesTime;
        [Json("bc")] public double BoostCoef;
        [Json("bh")] public double BoostLimitHours;
        [Json("bx")] public double BoostMaxLimit;
        [Json("ba")] public long? BraredexAllianceId;
        [Json("bt")] public List<long> BraredexTowerIds;
        [Json("bu")] public TimeSpan BunkerUnitTime;
        [Json("cc")] public double CaravanCapacity;
        [Json("cs")] public double CaravanSpeed;
        [Json("cf")] public double ConstrCoef;
        [Json("ci")] public double CrystalsPerConstructionItem;
        [Json("cr")] public double CrystalsPerResourceUnit;
        [Json("fb")] public double FreeBoostMinutes;
        [Json("ft")] public Resources FreeTechnologiesReseachedMiningBonusPercent;
        [Json("ih")] public double[] InstantObjectHours;
        [Json("ip")] public double[] InstantObjectPricePerHour;
        [Json("ix")] public double InstantObjectMaxPrice;
        /// <summary>
        /// The keys "in0" here and "nd0" below differ from "in" and "nd", which the inventory and
        /// notification parts already use.
        /// </summary>
        [Json("in0")] public double InstantObjectMinPrice;
        [Json("to")] public double InstantTroopsOrderMinPrice;
        [Json("th")] public double InstantTroopsOrderPricePerHour;
        [Json("ur")] public Resources InstantUnitReturnPricePerHour;
        [Json("ma")] public int MaxActiveLocations;
        [Json("mc")] public double MaxCaravanCapacity;
        [Json("mk")] public int MaxConstructionBlocks;
        [Json("md")] public long MaxDegradationMiningValue;
        [Json("nd0")] public long MinDegradationMiningValue;
        [Json("ml")] public int MaxNewLocationsPerRefresh;
        [Json("mm")] public double MinimalMoneyBalance;
        [Json("mp")] public double MutantPowerKoeff;
        [Json("nu")] public double NoviceUserDays;
        [Json("nl")] public int NoviceUserLevel;
        [Json("rl")] public int RaidLevelupLocationMaxLevel;
        [Json("ru")] public int[] RobotUpgradeList;
        [Json("su")] public double SkilledUserDays;
        [Json("tc")] public double TotalCoef;

        #endregion

        #region Lookups

        /// <summary>
        /// Built by Cache from the level infos rather than read from JSON; null until the set goes
        /// through SetCurrent.
        /// </summary>
        [JsonSkip] public List<OpenedFeature> OpeningByUserLevelTypes;
        /// <summary>
        /// Keyed by the id of the required skill. Each list names the skills that need it and the
        /// level they need.
        /// </summary>
        [JsonSkip] public Dictionary<int, List<SkillDependency>> SkillsDependencies;

        /// <summary>
        /// These three lookups are filled only by Cache and read only through Current by the static
        /// methods.
        /// </summary>
        private Dictionary<int, SceneObjectType> _typesById;
        private Dictionary<int, SceneObjectType> _drawingByTechnology;
        private Dictionary<int, SceneObjectType> _technologyByDrawing;

        #endregion

        /// <summary>
        /// Only SetCurrent assigns this.
        /// </summary>
        public static StaticData Current { get; private set; }

        /// <summary>
        /// Makes data the set in use and builds the lookups of it and of its parts.
        /// </summary>
        public static void SetCurrent(StaticData data)
        {
            // Must come before Cache, because Cache pairs drawings through GetObjectType, which
            // reads Current's id lookup.
            Current = data;
            // A null set clears Current, with nothing to cache.
            if (data != null)
                data.Cache();
        }

        [JsonSkip]
        public Dictionary<int, NotificationSettingsGroupData> NotificationGroupTypeData
        {
            // Null when the notification part is absent, which GetNotificationGroupData checks.
            get { return NotificationData == null ? null : NotificationData.NotificationSettings; }
        }

        public List<PurchaseBlackMarketItemGroupLimit> GetBlackMarketOffers()
        {
            return BlackMarketOffers;
        }

        public NotificationSettingsGroupData GetNotificationGroupData(NotificationSettingsGroup group)
        {
            NotificationSettingsGroupData data = null;
            if (NotificationGroupTypeData != null)
                NotificationGroupTypeData.TryGetValue((int)group, out data);
            return data;
        }

        /// <summary>
        /// Tutorial quests are those whose id lies in the tutorial prototype range.
        /// </summary>
        public bool IsTutorialQuest(int questId)
        {
            // Both bounds are inclusive, and a missing bound gives false. For example, with bounds
            // 100 and 200, quests 100 and 200 count as tutorial and quest 201 doesn't.
            return QuestData != null && QuestData.TutotialQuestMinPrototypeId != null && QuestData.TutotialQuestMaxPrototypeId != null
                   && questId >= QuestData.TutotialQuestMinPrototypeId.Value && questId <= QuestData.TutotialQuestMaxPrototypeId.Value;
        }

        #region Object types

        public static SceneObjectType GetObjectType(int id)
        {
            SceneObjectType type;
            // An unknown id gives null.
            Current._typesById.TryGetValue(id, out type);
            return type;
        }

        public static SceneObjectType GetObjectType(long id)
        {
            // Delegates with the id cast to int.
            return GetObjectType((int)id);
        }

        /// <summary>
        /// Troops have one saleable level.
        /// </summary>
        public static SaleableLevelInfo GetTroopsSaleableLevelInfo(SceneObjectType troopsType)
        {
            // The troop's single saleable level is level 1.
            return troopsType.SaleableInfo.GetLevelInfo(1);
        }

        public static SceneObjectType GetDrawingForTechnology(int technologyId)
        {
            SceneObjectType drawing;
            Current._drawingByTechnology.TryGetValue(technologyId, out drawing);
            return drawing;
        }

        public static SceneObjectType GetTechnologyForDrawing(int drawingId)
        {
            SceneObjectType technology;
            Current._technologyByDrawing.TryGetValue(drawingId, out technology);
            return technology;
        }

        /// <summary>
        /// 0 when the technology needs no drawing.
        /// </summary>
        public static int GetDrawingId(int technologyId)
        {
            var drawing = GetDrawingForTechnology(technologyId);
            // 0 stands for no drawing.
            return drawing == null ? 0 : drawing.Id;
        }

        /// <summary>
        /// 0 when no technology needs the drawing.
        /// </summary>
        public static int GetTechnologyId(int drawingId)
        {
            var technology = GetTechnologyForDrawing(drawingId);
            return technology == null ? 0 : technology.Id;
        }

        public static bool IsDrawingForTechnology(int drawingId, int technologyId)
        {
            // Rejecting drawing id 0 stops a technology without a drawing, for which GetDrawingId
            // gives 0, from matching it.
            return drawingId != 0 && GetDrawingId(technologyId) == drawingId;
        }

        /// <summary>
        /// Troop types one of whose levels needs the given object at the given level.
        /// </summary>
        public static IEnumerable<SceneObjectType> GetDependentTroops(SceneObjectType type, int level)
        {
            // Dependants are those needing the type at exactly this level; a troop needing level 2
            // isn't listed for level 3.
            return GetDependents(type, level).Where(t => t.IsTroop);
        }

        public static IEnumerable<SceneObjectType> GetDependentBuildings(SceneObjectType type, int level)
        {
            return GetDependents(type, level).Where(t => t.IsBuilding);
        }

        /// <summary>
        /// What needs the given object: the type and level of each dependant. With firstLevelOnly
        /// a dependant is named once, at its lowest level that needs the object.
        /// </summary>
        public static IEnumerable<RequiredObject> GetDepenedRequireds(SceneObjectType type, bool firstLevelOnly)
        {
            // Dependants come in the order of SceneObjectTypes.
            foreach (var dependant in Current.SceneObjectTypes)
            {
                // Levels come distinct and ascending, so breaking after the first yields the
                // lowest. For example, needs at the dependant's levels 3 and 1 yield 1 then 3, or
                // only 1 with firstLevelOnly.
                foreach (var level in GetRequiringLevels(dependant, type.Id))
                {
                    yield return new RequiredObject { RequiredType = RequiredType.SceneObject, TypeId = dependant.Id, Level = level };
                    if (firstLevelOnly)
                        break;
                }
            }
        }

        private static IEnumerable<SceneObjectType> GetDependents(SceneObjectType type, int level)
        {
            // Types without saleable info can't require anything and are skipped. The level
            // compared is the required level of the given type, not the dependant's own level.
            return Current.SceneObjectTypes.Where(t => t.SaleableInfo != null && GetRequired(t).Any(r => r.Value.TypeId == type.Id && r.Value.Level == level));
        }

        private static IEnumerable<int> GetRequiringLevels(SceneObjectType dependant, int typeId)
        {
            // The keys are the dependant's own levels, as GetRequired numbers them.
            return GetRequired(dependant).Where(r => r.Value.TypeId == typeId).Select(r => r.Key).Distinct().OrderBy(l => l);
        }

        /// <summary>
        /// The scene objects a type needs, with the level of the type that needs each: the
        /// type-wide ones count for level 1.
        /// </summary>
        private static IEnumerable<KeyValuePair<int, RequiredObject>> GetRequired(SceneObjectType type)
        {
            // A type that can't be sold has no requirements, so enumeration ends empty.
            var info = type.SaleableInfo;
            if (info == null)
                yield break;
            if (info.RequiredObjects != null)
            {
                // Only scene-object requirements are kept; other requirement kinds play no part in
                // dependencies.
                foreach (var required in info.RequiredObjects.Where(r => r.RequiredType == RequiredType.SceneObject))
                    yield return new KeyValuePair<int, RequiredObject>(1, required);
            }
            if (info.LevelInfos == null)
                yield break;
            // LevelInfos index 0 is level 1, so for example LevelInfos[2] reports level 3.
            for (var i = 0; i < info.LevelInfos.Length; i++)
            {
                var levelRequired = info.LevelInfos[i].RequiredObjects;
                if (levelRequired == null)
                    continue;
                foreach (var required in levelRequired.Where(r => r.RequiredType == RequiredType.SceneObject))
                    yield return new KeyValuePair<int, RequiredObject>(i + 1, required);
            }
        }

        #endregion

        #region Other types

        public static SectorSkinType GetSectorSkinType(int skinTypeId)
        {
            // A linear search; null when the list is absent or no skin has the id.
            return Current.SectorSkinTypes == null ? null : Current.SectorSkinTypes.Find(s => s.Id == skinTypeId);
        }

        public static ResourceMiningBoostType GetResourceMiningBoostType(BoostTypeId typeId, int percentage)
        {
            // A boost type matches only on both its boost kind and its exact percentage.
            return Current.ResourceMiningBoostTypes == null
                ? null
                : Current.ResourceMiningBoostTypes.Find(t => t.BoostTypeId == typeId && t.Percentage == percentage);
        }

        public static ResourceConsumptionBonusBoostType GetResourceConsumptionBonusBoostType(BoostTypeId typeId, int percentage)
        {
            // Searches the black market part's consumption boosts with the same type and
            // percentage match.
            var types = Current.BlackMarketData.ResourceConsumptionBoosts;
            return types == null ? null : types.Find(t => t.BoostTypeId == typeId && t.Percentage == percentage);
        }

        public static RaidLocationType GetRaidLocationType(RaidLocationTypeId typeId)
        {
            return Current.RaidLocationTypes == null ? null : Current.RaidLocationTypes.Find(t => t.Id == typeId);
        }

        /// <summary>
        /// The prize of a weekly rating place counted from 0; null below the prized places.
        /// </summary>
        public static UserPrize GetWeeklyRatingGoldMoneyPrize(int placeIndex)
        {
            var prizes = Current.WeeklyRatingPrizes;
            // For example, with 10 prizes, index 9 is the last prized place and index 10 gives
            // null.
            return prizes == null || placeIndex < 0 || placeIndex >= prizes.Count ? null : prizes[placeIndex];
        }

        #endregion

        private void Cache()
        {
            // Every lookup starts fresh, so calling SetCurrent again rebuilds them from the
            // current contents.
            _typesById = new Dictionary<int, SceneObjectType>();
            _drawingByTechnology = new Dictionary<int, SceneObjectType>();
            _technologyByDrawing = new Dictionary<int, SceneObjectType>();
            OpeningByUserLevelTypes = new List<OpenedFeature>();
            SkillsDependencies = new Dictionary<int, List<SkillDependency>>();

            if (SceneObjectTypes == null)
                SceneObjectTypes = new List<SceneObjectType>();
            // With a repeated id, the later type replaces the earlier one.
            foreach (var type in SceneObjectTypes)
                _typesById[type.Id] = type;

            // A technology's drawing is its first required scene object whose type carries
            // DrawingInfo.
            foreach (var technology in SceneObjectTypes.Where(t => t.IsTechnology))
            {
                var drawing = GetRequired(technology)
                    .Select(r => GetObjectType(r.Value.TypeId))
                    .FirstOrDefault(t => t != null && t.DrawingInfo != null);
                // A drawing already claimed by an earlier technology stays with it and the later
                // technology gets none, so both maps stay one-to-one.
                if (drawing == null || _technologyByDrawing.ContainsKey(drawing.Id))
                    continue;
                _drawingByTechnology[technology.Id] = drawing;
                _technologyByDrawing[drawing.Id] = technology;
            }

            // A level that the user's level unlocks is announced in the opened-feature popup too.
            foreach (var type in SceneObjectTypes.Where(t => t.SaleableInfo != null && t.SaleableInfo.LevelInfos != null))
            {
                // Level numbers are the index plus one, matching GetRequired.
                for (var i = 0; i < type.SaleableInfo.LevelInfos.Length; i++)
                {
                    var userLevel = type.SaleableInfo.LevelInfos[i].RequiredUserLevel;
                    if (userLevel != null)
                        OpeningByUserLevelTypes.Add(new OpenedFeature(userLevel.Value, i + 1, type.Id, showInOpenedFeaturePopup: true));
                }
            }
            // List.Sort is unstable, so entries with the same user level may change their relative
            // order.
            OpeningByUserLevelTypes.Sort((a, b) => a.ByUserLevel.CompareTo(b.ByUserLevel));

            if (SkillData != null && SkillData.SkillTypes != null)
            {
                // Each skill gets an entry first; the ContainsKey filter below then drops
                // requirements naming unknown skills. A repeated skill id resets its list.
                foreach (var skill in SkillData.SkillTypes)
                    SkillsDependencies[skill.Id] = new List<SkillDependency>();
                foreach (var skill in SkillData.SkillTypes.Where(s => s.RequiredSkills != null))
                {
                    foreach (var required in skill.RequiredSkills.Where(r => SkillsDependencies.ContainsKey(r.SkillTypeId)))
                        SkillsDependencies[required.SkillTypeId].Add(new SkillDependency { Id = skill.Id, Level = required.RequiredLevel });
                }
            }

            // Each present part builds its own lookups after the top-level ones; an absent part is
            // left out.
            if (BlackMarketData != null)
                BlackMarketData.Cache();
            if (SlotData != null)
                SlotData.Cache();
            if (DragonAbilitiesData != null)
                DragonAbilitiesData.Cache();
            if (AllianceCityData != null)
                AllianceCityData.Cache();
            if (InventoryData != null)
                InventoryData.Cache();
            if (ExternalSlotsData != null)
                ExternalSlotsData.Cache();
            if (AllianceData != null && AllianceData.TacticsData != null)
                AllianceData.TacticsData.Cache();
        }
    }
}
