/*
 * Builds the data and texts for the gem extraction popup. GetExtractGemPopupType picks the popup
 * variant from the gem level and the user's black-market extractors. GetExtractorsList then builds
 * the list entries: the matching extractor items, followed by one destroyer or free-extract entry.
 * Per entry, the icon, name, description, held count, action type and button label are derived
 * from the entry's ExtractorType and optional BlackMarketItem. GetExtractGemActionType feeds
 * GetExtractGemButtonText, and its count comes from GetExtractGemItemsCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Popups.RemoveGemsPopup;

namespace Assets.Mobile.ViewModel.Base.Helpers.Gems
{
    public static class ExtractGemHelper
    {
        /// <summary>
        /// Gems at level 4 or lower always get FreeExtract, whatever the user owns. Above that, the
        /// variant depends on whether the user holds a suitable extractor.
        /// </summary>
        public static ExtractGemPopupType GetExtractGemPopupType(UserReadGuard user, SceneObject gem)
        {
            if (gem.Level <= 4)
            {
                return ExtractGemPopupType.FreeExtract;
            }
            return CheckExtractorExistance(user, gem.Level) ? ExtractGemPopupType.ExtractorsExist : ExtractGemPopupType.NoExtractors;
        }

        /// <summary>
        /// Only GemExtractorLvl1To8 has its own icon, and every other item id maps to Lvl1To12.
        /// </summary>
        private static ExtractorIconType GetBlackMarketExtractorIconType(BlackMarketItem item)
        {
            var id = (BlackMarketItemId)item.Id;
            switch (id)
            {
                case BlackMarketItemId.GemExtractorLvl1To8:
                    return ExtractorIconType.Lvl1To8;

                default:
                    return ExtractorIconType.Lvl1To12;
            }
        }

        /// <summary>
        /// An Extractor entry with a null item, like any type not listed, falls back to the
        /// FreeExtractor icon.
        /// </summary>
        public static ExtractorIconType GetExtractItemType(BlackMarketItem item, ExtractorType extractorType)
        {
            switch (extractorType)
            {
                case ExtractorType.Destroyer:
                    return ExtractorIconType.Destroyer;
                case ExtractorType.FreeExtractor:
                    return ExtractorIconType.FreeExtractor;
                case ExtractorType.Extractor:
                    if (item != null)
                    {
                        return GetBlackMarketExtractorIconType(item);
                    }
                    break;
            }

            return ExtractorIconType.FreeExtractor;
        }

        /// <summary>
        /// Destroyer entries and Extractor entries without an item get an empty name. The free
        /// extractor name is the localized template filled with the range text "1-4".
        /// </summary>
        public static string GetExtractorName(ExtractorType extractorType, BlackMarketItem item)
        {
            switch (extractorType)
            {
                case ExtractorType.Extractor:
                    if (item != null)
                    {
                        return item.Name;
                    }
                    break;

                case ExtractorType.FreeExtractor:
                    return string.Format(Localizer.Instance.Localize("forms-gems-extractingItem-name"), "1-4");
            }
            return string.Empty;
        }

        /// <summary>
        /// The item argument is not read, and only Destroyer gets a description.
        /// </summary>
        public static string GetExtractGemDescriptionText(BlackMarketItem item, ExtractorType actionType)
        {
            switch (actionType)
            {
                case ExtractorType.Destroyer:
                     return Localizer.Instance.Localize("popups-removeGem-irretrievableDeletion");
            }
            return string.Empty;
        }

        public static string GetExtractGemPopupDesctiption(SceneObject gem)
        {
            if (gem == null || gem.Type == null || gem.Type.GemInfo == null)
            {
                return string.Empty;
            }

            // LevelInfos is indexed by Level - 1, so the gem level must be at least 1 and within
            // the table.
            GemBonus gemBonus = gem.Type.GemInfo.LevelInfos[gem.Level - 1].Bonus;
            // A positive AttackBonus selects the attack colour key, and zero or negative selects
            // defence. The localized name, with type name and level as arguments, is then inserted
            // into the explanation template.
            var name = Localizer.Instance.Localize(gemBonus.AttackBonus > 0 ?
                "popups-extractGemPopup-gemTypeColor-attack" : "popups-extractGemPopup-gemTypeColor-defence"
                , gem.Type.Name, gem.Level);

            var description = Localizer.Instance.Localize("popups-gems-extractingGemPopup-articleExplanation");

            return string.Format(description, name);
        }

        /// <summary>
        /// Returns null rather than an empty list when the gem or its GemInfo is missing. For
        /// FreeExtract the list holds only the single free entry. Otherwise it holds the matching
        /// extractors in ascending Id order, with the destroyer last.
        /// </summary>
        public static IEnumerable<ExtractGemListItemContext.Params> GetExtractorsList(SceneObject gem, ExtractGemPopupType type)
        {
            if (gem == null || gem.GemInfo == null)
            {
                return null;
            }

            var list = new List<ExtractGemListItemContext.Params>();

            if (type != ExtractGemPopupType.FreeExtract)
            {
                list.AddRange(GetGemExtractorsList(gem));
            }
            var destroyer = GetGemDestroyerContext(gem, type);
            list.Add(destroyer);

            return list;
        }

        private static IEnumerable<ExtractGemListItemContext.Params> GetGemExtractorsList(SceneObject gem)
        {
            if (gem == null)
            {
                return null;
            }

            // The query is lazy and inclusive at both ends of the gem range. A level 6 gem matches
            // an item covering 1 to 8 but not one covering 9 to 12.
            return StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[7]
                .Where(item => gem.Level >= item.GemRemovalData.GemLevelFrom && gem.Level <= item.GemRemovalData.GemLevelTo)
                .OrderBy(item => item.Id)
                .Select(item => new ExtractGemListItemContext.Params
                {
                    Item = item,
                    GemId = gem.Id,
                    ExtractorType = ExtractorType.Extractor
                });
        }

        private static ExtractGemListItemContext.Params GetGemDestroyerContext(SceneObject gem, ExtractGemPopupType type)
        {
            if (gem == null)
            {
                throw new ArgumentNullException("gem");
            }

            // The last entry carries no item, so the icon and name helpers take their item-less
            // branches for it.
            var extractorType = type != ExtractGemPopupType.FreeExtract ? ExtractorType.Destroyer : ExtractorType.FreeExtractor;
            return new ExtractGemListItemContext.Params
            {
                Item = null,
                GemId = gem.Id,
                ExtractorType = extractorType
            };
        }

        public static string GetExtractGemItemsExistanceInfoText(ExtractGemPopupType extractGemPopupType)
        {
            switch (extractGemPopupType)
            {
                case ExtractGemPopupType.ExtractorsExist:
                    return Localizer.Instance.Localize("popups-gems-extractingGemPopup-presentExtractorItemsLabel");

                case ExtractGemPopupType.NoExtractors:
                    return Localizer.Instance.Localize("popups-gems-activationGemPopup-noSuitableExtactor-info1");

                case ExtractGemPopupType.FreeExtract:
                    // The low-level text is filled with the LowGemsExtractLevel feature setting.
                    return string.Format(Localizer.Instance.Localize("popups-gems-extractingGemPopup-lowLevelGemInfo"), AppModel.Settings.Features.Unit.LowGemsExtractLevel);
            }
            return string.Empty;
        }

        private static bool CheckExtractorExistance(UserReadGuard user, int gemLevel)
        {
            // Returns false when there is no black-market data. Otherwise an item qualifies when
            // its upper gem level reaches the gem's level and the user holds at least one of it.
            return StaticData.Current.BlackMarketData != null &&
                   StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[7].Any(item => gemLevel <= item.GemRemovalData.GemLevelTo && user.BlackMarket.HasItems(item.Id));
        }

        public static int GetExtractGemItemsCount(UserReadGuard user, BlackMarketItem item)
        {
            // A null item, as on the destroyer or free entry, counts as 0 held.
            return item != null ? user.BlackMarket.GetItemsCount(item) : 0;
        }

        public static string GetExtractGemButtonText(ExtractorActionType actionType)
        {
            switch (actionType)
            {
                case ExtractorActionType.Destroy:
                    return Localizer.Instance.Localize("forms-gems-extractingItem-buttonRemoveLabel");

                // Extract and FreeExtract share the same button label.
                case ExtractorActionType.Extract:
                case ExtractorActionType.FreeExtract:
                    return Localizer.Instance.Localize("forms-gems-extractingItem-buttonExtractLabel");
            }
            // Fallback label, used for GoToMarket among others.
            return Localizer.Instance.Localize("forms-blackMarket-items-hireAndUse");
        }

        /// <summary>
        /// count is the number of that extractor the user holds. FreeExtractor and Destroyer
        /// entries ignore it.
        /// </summary>
        public static ExtractorActionType GetExtractGemActionType(ExtractorType removeGemType, int count)
        {
            switch (removeGemType)
            {
                case ExtractorType.FreeExtractor:
                    return ExtractorActionType.FreeExtract;

                case ExtractorType.Destroyer:
                    return ExtractorActionType.Destroy;

                default:
                    // An extractor the user holds none of gives GoToMarket.
                    return count > 0 ? ExtractorActionType.Extract : ExtractorActionType.GoToMarket;
            }
        }
    }
}
