/*
 * Converts trophy data into values for display. VIP activator durations and VIP point amounts are
 * matched against fixed tables to get an index. Trophy titles are built from the trophy type,
 * static object names and black market data. Localized descriptions and icon indices are chosen
 * for upgrade packs and auto-move bunker items.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    /// <summary>
    /// Хэлпер для трофея
    /// </summary>
    public static class TrophyHelper
    {
        /// <summary>
        /// The entries are passed to TimeSpan as minutes and compared with a duration given in
        /// seconds.
        /// </summary>
        private static readonly int[] VipActivatorDuration = { 30, 60, 1440, 2880, 10080, 43200 };

        private static readonly int[] VipPoints = { 1, 5, 20, 40, 75, 100, 150, 600 };

        /// <summary>
        /// Тип VIP-активатора по длительности
        /// </summary>
        public static int GetVipActivatorType(int duration)
        {
            // Example: a duration of 3600 seconds equals 60 minutes and returns index 1. A
            // duration with no match also returns 0, so it cannot be told apart from the first
            // entry.
            for (var i = 0; i < VipActivatorDuration.Length; ++i)
            {
                var activatorSeconds = (int)new TimeSpan(
                    0, 
                    VipActivatorDuration[i], 
                    0).TotalSeconds; // секунды

                if (duration == activatorSeconds)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the index of the table entry that equals points; for example, 40 gives 3. An
        /// amount not in the table gives 0, the same index as 1 point.
        /// </summary>
        public static int GetVipPointsType(int points)
        {
            var type = 0;
            for (var i = 0; i < VipPoints.Length; ++i)
            {
                if (points == VipPoints[i])
                {
                    type = i;
                }
            }
            return type;
        }

        /// <summary>
        /// Получить название трофея
        /// </summary>
        public static string SetName(Types type, int? id, double count)
        {
            // Troops with an id format as "name: count" using the current culture; Troops without
            // an id falls through to the empty string.
            switch (type)
            {
                case Types.Troops:
                    if (id != null)
                    {
                        var name = StaticData.GetObjectType(id.Value).Name;
                        return string.Format("{0}: {1}", name, count);
                    }
                    break;
                case Types.Resources:
                case Types.Experience:
                case Types.SkillPoints:
                case Types.VipPointsItem:
                case Types.VipPoints:
                    // The invariant culture keeps the number format the same on every device
                    // locale.
                    return count.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case Types.TimeBoost:
                    // A missing id returns null here rather than the empty string used by the
                    // other unmatched cases.
                    if (id == null)
                    {
                        return null;
                    }

                    var boostType = StaticData.Current.BlackMarketData.GetType(id.Value);
                    return BlackMarketItemHelper.GetConstructionTimeAcceleration(boostType);

                case Types.ResourceBoost:
                    // GetValueOrDefault makes a null id look up id 0 instead of throwing.
                    var resourceType = StaticData.Current.BlackMarketData.GetType(id.GetValueOrDefault());
                    return BlackMarketItemHelper.GetResourceBoostTitle(resourceType);
            }

            return string.Empty;
        }

        public static int GetTroopKingId(int id)
        {
            var sceneType = StaticData.GetObjectType(id);
            // Returns 0 when the object type or its troop info is missing.
            return (sceneType == null) || (sceneType.TroopsInfo == null) ? 0 : (int)sceneType.TroopsInfo.KindId;
        }

        public static string GetUpgradePackDescription(BlackMarketPackType type)
        {
            switch (type)
            {
                case BlackMarketPackType.UpgradeBuilding:
                    return Localizer.Instance.Localize("controls-trophyItem-ugradeBuildingInfo");
                case BlackMarketPackType.UpgradeTechnology1:
                    return Localizer.Instance.Localize("controls-trophyItem-upgradeTechnology1Info");
                case BlackMarketPackType.UpgradeTechnology2:
                    return Localizer.Instance.Localize("controls-trophyItem-upgradeTechnology2Info");
                // Pack types other than the three upgrade packs have no description.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Иконка автомоверов
        /// </summary>
        public static int GetAutoMoveTroopsBunkerIconId(
            BlackMarketItemId bmId)
        {
            switch (bmId)
            {
                case BlackMarketItemId.EffectUserAutoMoveTroopsBunker4H:
                    return 0;

                case BlackMarketItemId.EffectUserAutoMoveTroopsBunker4HBlack:
                    return 1;

                case BlackMarketItemId.EffectUserAutoMoveTroopsBunker8H:
                    return 2;
            }

            // Items other than the three listed fall back to icon 0, the same icon as the 4H item.
            return 0;
        }
    }
}
