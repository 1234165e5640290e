/*
 * Keeps a capped log of alliance resource changes. Add stamps each entry with the next transaction
 * id and the UTC time. It trims the oldest entry once the list grows past HistoryItemsLimit. The
 * caller gets the entry back and can attach a detail object describing the cause.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class AllianceResourcesHistory
    {
        /// <summary>
        /// This static is mutable and shared by every instance. Add removes only one item per call,
        /// so lowering the limit shrinks an existing list one entry at a time.
        /// </summary>
        public static int HistoryItemsLimit = 100;
        
        [JsonAttribute(@"m")] public List<Item> Items;
        /// <summary>
        /// This is the last id handed out. Because it is persisted, ids keep increasing across
        /// loads.
        /// </summary>
        [JsonAttribute(@"l")] public long LastTransactionId;

        [JsonAttribute("p")] public List<int> PrototypeIds;

        /// <summary>
        /// The detail fields stay null unless a caller sets them.
        /// </summary>
        public class Item
        {
            [JsonAttribute("i")] public long TransactionId;
            [JsonAttribute(@"r")] public AllianceResources Resources;
            [JsonAttribute(@"t")] public DateTime Time;
            [JsonAttribute(@"s")] public bool Canceled;

            [JsonAttribute("iu")] public CityUpgradeItem CityUpgrade;
            [JsonAttribute("id")] public CityDowngradeItem CityDowngrade;
            [JsonAttribute("ic")] public CityCancelUpgradeItem CityCancelUpgrade;
            [JsonAttribute("it")] public CityTechnologyUpgradeItem CityTechnologyUpgrade;
            [JsonAttribute("ib")] public QuestBonusObtainItem QuestBonusObtain;
            [JsonAttribute("im")] public MissionBonusObtainItem MissionBonusObtain;
            [JsonAttribute("ir")] public ResourcesBuyItem ResourcesBuy;

            /// <summary>
            /// Replaces any downgrade detail already set on this item.
            /// </summary>
            public void LogCityDowngrading(int fromLevel)
            {
                this.CityDowngrade = new CityDowngradeItem
                {
                    FromLevel = fromLevel
                };
            }

            public void LogCityCancelUpgrade(int toLevel)
            {
                this.CityCancelUpgrade = new CityCancelUpgradeItem
                {
                    ToLevel = toLevel
                };
            }
        }

        public Item Add(AllianceResources resources)
        {
            // The pre-increment means that with LastTransactionId at 41, the new item gets 42 and
            // the field becomes 42. An empty history therefore starts at 1.
            var item = new Item {TransactionId = ++LastTransactionId, Resources = resources, Time = DateTime.UtcNow};
            if (this.Items == null)
            {
                this.Items = new List<Item>();
            }
            this.Items.Add(item);
            // One Add raises the count by one, so removing index 0 (the oldest entry) keeps a list
            // that was within the limit at the limit. With a limit of 100, the 101st item pushes
            // out the first.
            if (this.Items.Count > HistoryItemsLimit)
            {
                this.Items.RemoveAt(0);
            }
            return item;
        }
        public class CityUpgradeItem
        {
            [JsonAttribute("u")] public long UserId;
            [JsonAttribute("l")] public int ToLevel;
        }
        public class CityDowngradeItem
        {
            [JsonAttribute("l")] public int FromLevel;
        }
        public class CityCancelUpgradeItem
        {
            [JsonAttribute("l")] public int ToLevel;
        }
        public class CityTechnologyUpgradeItem
        {
            [JsonAttribute("t")] public int TechnologyTypeId;
            [JsonAttribute("l")] public int ToLevel;
        }

        public class QuestBonusObtainItem
        {
            [JsonAttribute("n")] public string TournamentName;
        }

        public class MissionBonusObtainItem
        {
            [JsonAttribute("n")] public Assets.Core.Model.Gameplay.Alliances.Data.AllianceMissionStatsType MissionStatsType;
        }

        public class ResourcesBuyItem
        {
            [JsonAttribute("u")] public long UserId;
        }
    }
}
