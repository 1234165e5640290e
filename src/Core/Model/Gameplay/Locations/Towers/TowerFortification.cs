/*
 * Holds one fortification's level, upgrade timing and collected resources, and follows the same
 * cycle as the tower. TryAddResources fills the store up to the price of level Level + 1 from
 * static tower data. StartUpgrade sets the finish time from that level's construction seconds and
 * empties the store, and FinishUpgrade raises Level. The transfer history is capped at the same
 * length as the tower's.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers
{
    public class TowerFortification
    {
        [JsonAttribute("t")]
        public TowerFortificationTypeId TypeId;

        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("s")]
        public DateTime? StartUpgradeTime;

        [JsonAttribute("f")]
        public DateTime? FinishUpgradeTime;

        [JsonAttribute("r")]
        public Resources Resources;

        [JsonAttribute("h")]
        public List<ResourceTransfer> ResourceTransferHistory;

        /// <summary>
        /// Leaves every field at its default, so Resources is null.
        /// </summary>
        public TowerFortification()
        {
        }

        /// <summary>
        /// Starts at level 0 with an empty store.
        /// </summary>
        public TowerFortification(TowerFortificationTypeId typeId)
        {
            TypeId = typeId;
            Resources = new Resources();
        }

        /// <summary>
        /// Level counts completed levels, so the fortification is at max when Level equals the
        /// number of level entries for its type; the enum value indexes that table.
        /// </summary>
        public bool IsMaxLevel()
        {
            return StaticData.Current.TowerData.FortificationLevelInfos[(int)TypeId].Length == Level;
        }

        /// <summary>
        /// True when the stored resources can cover the price of the next level.
        /// </summary>
        public bool IsFullResourcesStorage()
        {
            var nextLevelData = StaticData.Current.TowerData.GetFortificationLevelInfo(TypeId, Level + 1);
            return Resources.CanSubstract(nextLevelData.Price);
        }

        public void StartUpgrade(DateTime startTime)
        {
            var nextLevelData = StaticData.Current.TowerData.GetFortificationLevelInfo(TypeId, Level + 1);
            StartUpgradeTime = startTime;
            FinishUpgradeTime = startTime.AddSeconds(nextLevelData.ConstructionSeconds);
            Resources = new Resources();
        }

        public void FinishUpgrade()
        {
            Level += 1;
            StartUpgradeTime = null;
            FinishUpgradeTime = null;
			Resources = new Resources();
        }

        /// <summary>
        /// Caps additions the same way as the tower's AddResources, but prices them from the next
        /// level, and returns false with an empty addedResources when the store was already full.
        /// </summary>
        public bool TryAddResources(Common.Resources resources, out Resources addedResources)
        {
            var nextLevelData = StaticData.Current.TowerData.GetFortificationLevelInfo(TypeId, Level + 1);
            var towerUpgradePriceResources = nextLevelData.Price;
            if (IsFullResourcesStorage())
            {
                addedResources = new Resources();
                return false;
            }
            var sum = Resources.Clone().Add(resources);
            var exceededResources = sum.Withhold(towerUpgradePriceResources);
            addedResources = resources.Clone().Substract(exceededResources);
            Resources.Add(addedResources);
            return true;
        }

        /// <summary>
        /// Keeps the newest entry first and trims from the tail down to the tower's cap of 30.
        /// </summary>
        public void AddResourcesHistory(ResourceTransfer item)
        {
            if (ResourceTransferHistory == null)
            {
                ResourceTransferHistory = new List<ResourceTransfer>();
            }
            ResourceTransferHistory.Insert(0, item);
            if (ResourceTransferHistory.Count > LocationTowerData.ResourceTransferHistoryMaxCount)
            {
                var count = ResourceTransferHistory.Count - LocationTowerData.ResourceTransferHistoryMaxCount;
                ResourceTransferHistory.RemoveRange(ResourceTransferHistory.Count - count, count);
            }
        }
    }
}
