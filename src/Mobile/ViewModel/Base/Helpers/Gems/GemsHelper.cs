/*
 * Builds view data and localized text for gems, gem chests and gem removals. GetGemsVoList merges
 * chest boxes, removal boxes and owned gem objects into GemVo counts, all built by GetGemVoDic.
 * The other helpers rank gems for sorting, count pairs of equal gems up to the gems lab's craft
 * level limit, check whether the lab level permits activating a gem level, and turn GemBonus
 * values into display rows and strings. Game rules come from StaticData tables and user state from
 * UserReadGuard; only GetGemIdsForCrafting opens its own read guard, which its using block
 * disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.Mobile.ViewModel.Base.Helpers.Gems
{
    public static class GemsHelper
    {
        /// <summary>
        /// One display row for a group of identical items: a box type with its summed active count,
        /// or a gem type and level with the number of such gems owned.
        /// </summary>
        public class GemVo
        {
            /// <summary>
            /// Id of the first gem seen for the group; box rows keep 0.
            /// </summary>
            public long Id;
            public Int32 TypeId;
            /// <summary>
            /// Gem level; box rows keep 0.
            /// </summary>
            public Int32 Level;
            /// <summary>
            /// Starts at 0 and is raised per box by its active count, or by one per owned gem.
            /// </summary>
            public Int32 Count;
            public Trophies.Types Type;
        }

        #region Filter Gem Troops

        public enum FilterGemTroopsType
        {
            All,
            Attack,
            Deffence
        }

        #endregion

        #region Gem Bonus

        /// <summary>
        /// All is -1 so that GetGemBonusTypes can skip it by sign; the other members run 0 to 4 and
        /// that order fixes the order of bonus rows.
        /// </summary>
        public enum GemBonusType
        {
            All = -1,
            Attack,
            DefenceInfantry,
            DefenceArmoured,
            DefenceArtillery,
            DefenceAerospace
        }

        #endregion

        /// <summary>
        /// Inclusive range check: 405 and 411 give true, 404 and 412 give false.
        /// </summary>
        public static bool IsGemChestBonus(int typeId)
        {
            return typeId >= 405 && typeId <= 411;
        }

        /// <summary>
        /// Each source goes through a separate GetGemVoDic call, so box type ids and gem keys never
        /// share one dictionary and cannot collide.
        /// </summary>
        public static IEnumerable<GemVo> GetGemsVoList(UserReadGuard user, IEnumerable<SceneObject> gems,
            Dictionary<int, BmiBox> chests, Dictionary<int, BmiBox> removals = null)
        {
            var dictGems = GetGemVoDic(user, chests);
            // Union compares GemVo by reference because GemVo does not override equality, so rows
            // from different calls are never merged; the result is lazy and is evaluated when
            // enumerated. A null removals dictionary contributes nothing.
            dictGems = dictGems.Union(GetGemVoDic(user, removals));
            dictGems = dictGems.Union(GetGemVoDic(user, null, gems));

            return dictGems;
        }

        /// <summary>
        /// Groups boxes by type id and gems by TypeId*100+Level in one dictionary and returns its
        /// values; with both sources null it returns an empty collection.
        /// </summary>
        private static IEnumerable<GemVo> GetGemVoDic(UserReadGuard user, Dictionary<int, BmiBox> dict = null,
            IEnumerable<SceneObject> gems = null)
        {
            var dictGems = new Dictionary<int, GemVo>();

            // user chests
            if (dict != null)
            {
                foreach (var item in dict)
                {
                    var typeId = item.Key;
                    var chest = item.Value;

                    GemVo vo;

                    if (!dictGems.TryGetValue(typeId, out vo))
                    {
                        // Type ids outside both ranges keep the GemChest default: 402 gives
                        // GemChest, 452 gives GemRemoval, and 430 also gives GemChest.
                        var gemType = Trophies.Types.GemChest;
                        if (typeId >= 400 &&
                            typeId <= 404) gemType = Trophies.Types.GemChest;
                        else if (typeId >= 450 &&
                                 typeId <= 455) gemType = Trophies.Types.GemRemoval;

                        vo = new GemVo
                        {
                            Id = 0,
                            Level = 0,
                            TypeId = typeId,
                            Type = gemType
                        };

                        dictGems[typeId] = vo;
                    }

                    // Counts only what the box reports as active at the user's normalized time, so
                    // the same box can count differently at different times.
                    vo.Count += chest.GetAciveCount(user.Normalization.Time);
                }
            }


            // user gems
            if (gems != null)
            {
                foreach (var gem in gems)
                {
                    // Combines type and level into one key, e.g. type 7 at level 3 gives 703, so
                    // gems of the same type but different levels get separate rows.
                    var gemId = gem.TypeId*100 + gem.Level;
                    GemVo vo;

                    if (!dictGems.TryGetValue(gemId, out vo))
                    {
                        vo = new GemVo
                        {
                            Id = gem.Id,
                            TypeId = gem.TypeId,
                            Level = gem.Level,
                            Type = Trophies.Types.Gem
                        };
                        dictGems[gemId] = vo;
                    }

                    vo.Count++;
                }
            }

            return dictGems.Values;
        }

        /// <summary>
        /// Maps a chest type id to a zero-based icon slot, e.g. 403 gives 3; ids below 400 give
        /// negative indexes.
        /// </summary>
        public static int GetChestIconIndex(int typeId)
        {
            return typeId - 400;
        }

        /// <summary>
        /// Same mapping for removals, e.g. 452 gives 2.
        /// </summary>
        public static int GetRemovalIconIndex(int typeId)
        {
            return typeId - 450;
        }

        /// <summary>
        /// Returns at most two of the user's gems with the given type and level, in inventory
        /// order; if fewer match, it returns the zero or one found.
        /// </summary>
        public static List<SceneObject> GetGemIdsForCrafting(int typeId, int level)
        {
            const int pair = 2;
            var count = 0;
            var itemsList = new List<SceneObject>();
            using (var user = AppModel.ReadUser())
            {
                foreach (var gemItem in user.Gem.Gems)
                {
                    // The limit is checked before each gem, so the loop stops at the gem after the
                    // second match, and the using block still disposes the user guard on this
                    // early return.
                    if (count >= pair) return itemsList;
                    if (gemItem.TypeId == typeId && gemItem.Level == level)
                    {
                        itemsList.Add(gemItem);
                        count++;
                    }
                }
                return itemsList;
            }
        }

        /// <summary>
        /// Ascending comparison of two type ids, fit for use as a Comparison&lt;int&gt; when
        /// sorting chest and removal ids.
        /// </summary>
        public static int SortGemChestsRemovalsByTypeId(int chestTypeId, int chestTypeId2)
        {
            var chestType = chestTypeId;
            var chestType2 = chestTypeId2;

            if (chestType > chestType2) return 1;
            return chestType < chestType2 ? -1 : 0;
        }

        /// <summary>
        /// Ascending comparison by GetSortWeight, so gems with lower weights come first;
        /// gemLevelHighest is passed through to both weight calls.
        /// </summary>
        public static int SortGemsByInfluenceType(SceneObject gem1, SceneObject gem2, int gemLevelHighest)
        {
            var gem1Weight = GetSortWeight(gem1, gemLevelHighest);
            var gem2Weight = GetSortWeight(gem2, gemLevelHighest);

            if (gem1Weight > gem2Weight) return 1;
            return gem1Weight < gem2Weight ? -1 : 0;
        }

        /// <summary>
        /// Builds a rank from the bonus kind, the troop group, whether the level exceeds
        /// gemLevelHighest, and the level itself. E.g. an attack gem for infantry at level 3 with
        /// highest 5 gives 1000+500+17 = 1517; a defence gem for aerospace at level 6 with highest
        /// 5 gives 2000+200+5000+14 = 7214.
        /// </summary>
        private static int GetSortWeight(SceneObject gem, int gemLevelHighest)
        {
            var weight = 0;

            // Only the first affected type decides the troop group, and First throws if
            // AffectedTypes is empty.
            var influenceTypeId = gem.Type.GemInfo.AffectedTypes.First();

            var influencedTroopsGroup = StaticData.GetObjectType(influenceTypeId).TroopsInfo.GroupId;

            // LevelInfos is indexed from zero and gem levels from one, so Level must be at least
            // 1.
            var gemLevelInfo = gem.Type.GemInfo.LevelInfos[gem.Level - 1];

            var gemBonus = gemLevelInfo.Bonus;

            // Only a positive attack bonus counts as attacking; a zero or negative attack bonus
            // ranks the gem as defensive.
            var improvesAttacking = gemBonus.AttackBonus > 0;

            // Primary weight - bonus type
            weight += improvesAttacking ? 1000 : 2000;

            // Groups not listed here add nothing.
            if (influencedTroopsGroup == TroopsGroupId.Aerospace)
                weight += 200;
            else if (influencedTroopsGroup == TroopsGroupId.Artillery)
                weight += 300;
            else if (influencedTroopsGroup == TroopsGroupId.Armoured)
                weight += 400;
            else if (influencedTroopsGroup == TroopsGroupId.Infantry)
                weight += 500;

            var delta = gem.Level - gemLevelHighest;
            // Adds 5000 so that gems above the given highest level sort after all others.
            if (delta > 0) // Greater than inventory gems
                weight += 5000;


            // Within the same kind and group, a higher level gives a smaller weight, so
            // higher-level gems sort first.
            weight += 20 - gem.Level;


            return weight;
        }

        /// <summary>
        /// Each extractor tier and its bonus variant share one title key; any other id gives an
        /// empty string.
        /// </summary>
        public static string GetRemovalTitle(int typeId)
        {
            switch ((BlackMarketItemId) typeId)
            {
                case BlackMarketItemId.GemExtractorLvl1To4Bonus:
                case BlackMarketItemId.GemExtractorLvl1To4:
                    return Localizer.Instance.Localize("controls-trophyItem-gemRemoval4lvl");
                case BlackMarketItemId.GemExtractorLvl1To8:
                case BlackMarketItemId.GemExtractorLvl1To8Bonus:
                    return Localizer.Instance.Localize("controls-trophyItem-gemRemoval8lvl");
                case BlackMarketItemId.GemExtractorLvl1To12:
                case BlackMarketItemId.GemExtractorLvl1To12Bonus:
                    return Localizer.Instance.Localize("controls-trophyItem-gemRemoval12lvl");
            }

            return string.Empty;
        }

        /// <summary>
        /// Counts pairs of same-type, same-level gems for each level from 1 up to one below the
        /// lab's craft limit. With a limit of 4 and 5 level-1 gems of one type, that type adds 5/2
        /// = 2 pairs; level-4 gems are not counted.
        /// </summary>
        public static int GetGemsCraftPairCount(UserReadGuard user, List<SceneObject> gems)
        {
            var count = 0;
            // The result is used without a null check, so the user's sector must contain a gems
            // lab.
            var craftCenter = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab);

            var maxCraftLevel = craftCenter.Type.BuildingInfo.GetLevelInfo(craftCenter.Level).GemCraftLevelLimit;
            var currentLevel = 1;
            // A null limit skips the loop and gives 0.
            while (maxCraftLevel != null && currentLevel < maxCraftLevel)
            {
                foreach (var gemGroup in gems.GroupBy(g => g.TypeId).ToList())
                    count += gemGroup.Count(g => g.Level == currentLevel) / 2;

                currentLevel++;
            }

            return count;
        }


        #region Gem state

        /// <summary>
        /// Gives the same answer as CheckActivationAvailability for the lab level and gem level.
        /// </summary>
        public static bool GetGemActivationState(int gemLabLevel, int level)
        {
            return CheckActivationAvailability(gemLabLevel, level);
        }

        /// <summary>
        /// The blocked message takes the building level as its format argument.
        /// </summary>
        public static string GetActivationInfoText(bool activationAllowed, int buldingLevel)
        {
            return !activationAllowed
                ? Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle-gemHighLevel",
                    buldingLevel)
                : Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle");
        }

        public static string GetButtonText(bool activationAllowed)
        {
            return !activationAllowed
                ? Localizer.Instance.Localize("popups-gems-activationGemPopup-buttonUpdateBuildingLabel")
                : Localizer.Instance.Localize("forms-gems-activationGemsControl-buttonActivateLabel");
        }

        /// <summary>
        /// Reads the craft limit for the given lab level from static data. With a limit of 4, level
        /// 4 is allowed and level 5 is not; a null limit blocks every level.
        /// </summary>
        private static bool CheckActivationAvailability(int gemLabLevel, int level)
        {
            var gemLabType = StaticData.GetObjectType(BuildingTypeId.BuildingIdGemsLab);
            var gemLimit = gemLabType.BuildingInfo.GetLevelInfo(gemLabLevel).GemCraftLevelLimit;

            return gemLimit != null && level <= gemLimit;
        }

        /// <summary>
        /// Scans lab levels from the current one up to and including LevelInfos.Length and returns
        /// the first whose limit is null or at least gemLevel. E.g. from level 2 with limits 4 and
        /// 6 at levels 2 and 3, gem level 6 gives 3. If no level qualifies, the input level is
        /// returned unchanged.
        /// </summary>
        public static int GetRequiredGemLabLevel(int gemLabLevel, int gemLevel)
        {
            var gemLabType = StaticData.GetObjectType(BuildingTypeId.BuildingIdGemsLab);
            for (var i = gemLabLevel; i <= gemLabType.BuildingInfo.LevelInfos.Length; ++i)
            {
                var nextLevel = gemLabType.BuildingInfo.GetLevelInfo(i);
                // Unlike CheckActivationAvailability, a null limit is accepted here as the
                // required level.
                if (nextLevel.GemCraftLevelLimit != null && gemLevel > nextLevel.GemCraftLevelLimit)
                    continue;

                gemLabLevel = i;
                break;
            }

            return gemLabLevel;
        }

        #endregion

        #region GemBonuses

        /// <summary>
        /// Yields Attack through DefenceAerospace and skips All, the only negative member.
        /// </summary>
        private static IEnumerable<GemBonusType> GetGemBonusTypes()
        {
            foreach (var type in Enum.GetValues(typeof (GemBonusType)))
            {
                if ((int) type < 0)
                    continue;

                yield return (GemBonusType) type;
            }
        }

        /// <summary>
        /// Returns true and sets both outputs only when the field matching bonusType is non-zero,
        /// whether positive or negative; a null bonus or the All type returns false with both
        /// outputs empty.
        /// </summary>
        private static bool GetGemBonusText(GemBonus bonus, GemBonusType bonusType, out string bonusValue,
            out string text)
        {
            bonusValue = string.Empty;
            text = string.Empty;
            if (bonus == null) return false;

            switch (bonusType)
            {
                case GemBonusType.Attack:
                    if (Math.Abs(bonus.AttackBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonus.AttackBonus);

                        text =
                            Localizer.Instance.Localize(
                                "popups-gems-activationGemPopup-gemBonus-attackBonus");
                    }
                    break;

                case GemBonusType.DefenceInfantry:
                    if (Math.Abs(bonus.DefenceInfantryBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonus.DefenceInfantryBonus);

                        text =
                            Localizer.Instance.Localize(
                                "popups-gems-activationGemPopup-gemBonus-defenceInfantryBonus");
                    }
                    break;

                case GemBonusType.DefenceArmoured:
                    if (Math.Abs(bonus.DefenceArmouredBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonus.DefenceArmouredBonus);

                        text =
                            Localizer.Instance.Localize(
                                "popups-gems-activationGemPopup-gemBonus-defenceArmouredBonus");
                    }
                    break;

                case GemBonusType.DefenceArtillery:
                    if (Math.Abs(bonus.DefenceArtilleryBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonus.DefenceArtilleryBonus);

                        text =
                            Localizer.Instance.Localize(
                                "popups-gems-activationGemPopup-gemBonus-defenceArtilleryBonus");
                    }
                    break;

                case GemBonusType.DefenceAerospace:
                    if (Math.Abs(bonus.DefenceAerospaceBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonus.DefenceAerospaceBonus);

                        text =
                            Localizer.Instance.Localize(
                                "popups-gems-activationGemPopup-gemBonus-defenceAerospaceBonus");
                    }
                    break;
            }

            // The result depends only on bonusValue, which is set together with text.
            return string.IsNullOrEmpty(bonusValue) == false;
        }

        /// <summary>
        /// Returns the first non-zero bonus in the order attack, infantry, armoured, artillery,
        /// aerospace, or null if all are zero; bonus must not be null.
        /// </summary>
        public static GemBonusType? GetGemBonusType(GemBonus bonus)
        {
            if (Math.Abs(bonus.AttackBonus) > double.Epsilon)
            {
                return GemBonusType.Attack;
            }

            if (Math.Abs(bonus.DefenceInfantryBonus) > double.Epsilon)
            {
                return GemBonusType.DefenceInfantry;
            }

            if (Math.Abs(bonus.DefenceArmouredBonus) > double.Epsilon)
            {
                return GemBonusType.DefenceArmoured;
            }

            if (Math.Abs(bonus.DefenceArtilleryBonus) > double.Epsilon)
            {
                return GemBonusType.DefenceArtillery;
            }

            if (Math.Abs(bonus.DefenceAerospaceBonus) > double.Epsilon)
            {
                return GemBonusType.DefenceAerospace;
            }

            return null;
        }

        /// <summary>
        /// Returns null for null input; otherwise the distinct troop group ids of the given types,
        /// in first-seen order, e.g. two infantry types and one armoured type give [Infantry,
        /// Armoured].
        /// </summary>
        [CanBeNull]
        public static List<int> GetAffectedTroopGroupsList(IEnumerable<int> affectedTypes)
        {
            if (affectedTypes == null)
                return null;

            var list = new List<int>();

            foreach (var affectedType in affectedTypes)
            {
                var troopInfo = StaticData.GetObjectType(affectedType);
                // Types unknown to static data, or without troop info, are skipped.
                if (troopInfo == null || troopInfo.TroopsInfo == null)
                    continue;

                if (list.Contains((int) troopInfo.TroopsInfo.GroupId) == false)
                    list.Add((int) troopInfo.TroopsInfo.GroupId);
            }

            return list;
        }

        /// <summary>
        /// Joins localized group titles with ", "; null input gives an empty string. The separator
        /// is added only after a non-empty text, so an empty title adds no comma.
        /// </summary>
        public static string GetAffectedTypesString(IEnumerable<int> affectedGroups)
        {
            if (affectedGroups == null)
                return string.Empty;

            var typesString = string.Empty;
            foreach (var item in affectedGroups)
            {
                if (!string.IsNullOrEmpty(typesString))
                    typesString += ", ";
                typesString += Localizer.Instance.Localize(TroopsLocalizationHelper.GetTroopsGroupIdTitle((TroopsGroupId) item));
            }
            return typesString;
        }

        public static string GetAffectedFunctionString(GemBonus bonus)
        {
            // A zero or negative attack bonus is shown as the defensive kind.
            var kindId = bonus.AttackBonus > 0 ? TroopsKindId.Attacking : TroopsKindId.Defensive;
            return TroopsTypeInfoHelper.GetUnitKind(kindId);
        }

        /// <summary>
        /// Yields lazily one state per bonus type with a non-zero value, in GemBonusType order; a
        /// null bonus yields nothing. Each state refers to the same bonus object.
        /// </summary>
        public static IEnumerable<GemBonusItemContext.State> GetGroupBonusesList(GemBonus bonus, bool showText)
        {
            foreach (var group in GetGemBonusTypes())
            {
                string bonusValue;
                string text;
                if (GetGemBonusText(bonus, group, out bonusValue, out text))
                {
                    yield return new GemBonusItemContext.State
                    {
                        BonusType = group,
                        Value = bonusValue,
                        Text = showText ? text : string.Empty,
                        Bonuses = bonus
                    };
                }
            }
        }

        /// <summary>
        /// Formats a row as the localized group label, ": +", then the localized value; the All
        /// type gives an empty string.
        /// </summary>
        public static string GetBonusTroopsTypeInfluence(GemBonusType bonusType, GemBonus bonuses)
        {
            switch (bonusType)
            {
                case GemBonusType.Attack:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-unitInfo-troopsKindAttacking"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.AttackBonus));

                case GemBonusType.DefenceInfantry:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.DefenceInfantryBonus));

                case GemBonusType.DefenceArmoured:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.DefenceArmouredBonus));

                case GemBonusType.DefenceArtillery:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.DefenceArtilleryBonus));

                case GemBonusType.DefenceAerospace:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-common-troopsOrderIdAerospace"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.DefenceAerospaceBonus));
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the attack bonus if it is non-zero; otherwise returns the mean of the four
        /// defence bonuses, e.g. 8, 4, 0 and 0 give 3.
        /// </summary>
        public static string GetAverageBonus(GemBonus gemBonus)
        {
            if (Math.Abs(gemBonus.AttackBonus) > double.Epsilon)
                return Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", gemBonus.AttackBonus);

            var avBonus = (gemBonus.DefenceAerospaceBonus +
                           gemBonus.DefenceArmouredBonus +
                           gemBonus.DefenceArtilleryBonus +
                           gemBonus.DefenceInfantryBonus) /4;

            return Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value", avBonus);
        }

        #endregion
    }
}
