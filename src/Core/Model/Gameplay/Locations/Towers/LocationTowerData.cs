/*
 * Holds a tower's serialized state and the rules that change it. AddResources fills the store up
 * to the current level's upgrade price, read from static tower data. StartUpgrade sets the finish
 * time and empties the store. FinishUpgrade raises Level and, when the defender limit feature is
 * on, rebuilds UnitSlots. Static tables are read at Level - 1, so Level must be at least 1 and
 * within those tables.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers
{
    public class LocationTowerData
    {
        /// <summary>
        /// Cap on the length of the transfer history, shared with TowerFortification's history.
        /// </summary>
        public const int ResourceTransferHistoryMaxCount = 30;

        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("r")]
        public Resources Resources;

        [JsonAttribute("h")]
        public List<ResourceTransfer> ResourceTransferHistory;

        [JsonAttribute("c")]
        public DateTime? ConsumptionStartTime;

        [JsonAttribute("d")]
        public DateTime? LastDowngradeTime;

        [JsonAttribute("z")]
        public DateTime? LastTowerGuardAttackTime;

        [JsonAttribute("y")]
        public DateTime? NextTowerGuardAttackTime;

        [JsonAttribute("i")]
        public bool NextTowerGuardAttackIsIntelligence;

        [JsonAttribute("p")]
        public double GuardPowerLimit;

        [JsonAttribute("a")]
        public double Antigen;

        [JsonAttribute("m")]
        public List<AntigenMutation> AntigenMutationHistory;

        [JsonAttribute("t")]
        public List<AntigenTransfer> AntigenTransferHistory;

        [JsonAttribute("o")]
        public List<TroopsTransfer> TroopsTransferHistory;

        [JsonAttribute("s")]
        public List<TowerUnitSlot> UnitSlots;

        [JsonAttribute("n")]
        public long Number;

        [JsonAttribute("f")]
        public TowerFortificationData FortificationData;

        [JsonAttribute("us")]
        public DateTime? UpgradeStartTime;

        [JsonAttribute("uf")]
        public DateTime? UpgradeFinishTime;

        /// <summary>
        /// Keeps the newest entry first: the item goes to index 0 and entries past the cap are cut
        /// from the tail, so the oldest ones drop.
        /// </summary>
        public void AddResourcesHistory(ResourceTransfer item)
        {
            if (ResourceTransferHistory == null)
            {
                ResourceTransferHistory = new List<ResourceTransfer>();
            }
            ResourceTransferHistory.Insert(0, item);
            if (ResourceTransferHistory.Count > ResourceTransferHistoryMaxCount)
            {
                // Trims every extra entry, so a list loaded longer than the cap is cut as well;
                // with 31 entries, count is 1 and only index 30 is removed.
                var count = ResourceTransferHistory.Count - ResourceTransferHistoryMaxCount;
                ResourceTransferHistory.RemoveRange(ResourceTransferHistory.Count - count, count);
            }
        }

		private Resources GetResourcesUpgradePrice()
		{
			var staticResource = Static.StaticData.Current.TowerData.UpgradePrice[Level - 1];
			var resources = Common.Resources.FromTUM(staticResource.Titanite, staticResource.Uranium, staticResource.Money);
			return resources;
		}

		/// <summary>
		/// Adds only the part of the incoming resources that fits under the upgrade price and
		/// reports that part in addedResources, which is empty when storage is already full.
		/// </summary>
		public void AddResources(Common.Resources resources, out Resources addedResources)
		{
			var towerUpgradePriceResources = GetResourcesUpgradePrice();

			if (IsFullResourcesStorage())
			{
				addedResources = new Resources();
				return;
			}

			var sum = Resources.Clone().Add(resources);
			// The result of Withhold on the tentative total is taken off the incoming amount; if
			// it is the part above the price, stored 80 plus incoming 50 against a price of 100
			// adds 20.
			var exceededResources = sum.Withhold(towerUpgradePriceResources);
			addedResources = resources.Clone().Substract(exceededResources);
			Resources.Add(addedResources);
		}

		/// <summary>
		/// True once the stored resources can cover the whole upgrade price, as judged by
		/// CanSubstract.
		/// </summary>
		public bool IsFullResourcesStorage()
		{
			var towerUpgradePriceResources = GetResourcesUpgradePrice();
			return Resources.CanSubstract(towerUpgradePriceResources);
		}

        /// <summary>
        /// Returns the first slot with a matching SlotId, or null when there are no slots or none
        /// match.
        /// </summary>
        public TowerUnitSlot GetUnitSlot(int id)
        {
            if (UnitSlots == null)
            {
                return null;
            }

            foreach (var unitSlot in UnitSlots)
            {
                if (unitSlot.SlotId == id)
                {
                    return unitSlot;
                }
            }
            return null;
        }

		public void StartUpgrade(DateTime startTime)
        {
			// The duration comes from the entry for the current level, read before FinishUpgrade
			// raises Level.
			var sec = Static.StaticData.Current.TowerData.UpgradeSeconds[Level - 1];
            UpgradeStartTime = startTime;
			UpgradeFinishTime = startTime.AddSeconds(sec);
            Resources = new Resources();
        }

		public void FinishUpgrade()
        {
            // Level rises first because the slot rebuild below reads the static layout for the new
            // level.
            Level += 1;
            UpgradeStartTime = null;
            UpgradeFinishTime = null;
            Resources = new Resources();
            if (AppModel.Settings.Features.Towers.DefenderLimitEnabled)
            {
                UpgradeUnitSlotsToCurrentLevel();
            }
        }

        /// <summary>
        /// Rebuilds UnitSlots from the static layout for Level, then carries over occupants and
        /// purchases from the old slots. UnitSlots must be non-null because its contents are copied
        /// first, and a missing layout table or row throws IndexOutOfRangeException.
        /// </summary>
        private void UpgradeUnitSlotsToCurrentLevel()
        {
            var index = Level - 1; //index in static is from 0
            var arr = Static.StaticData.Current.TowerData.TowerUnitSlotsByLevel;
            if (arr == null || index < 0 || index >= arr.Length)
            {
                throw new IndexOutOfRangeException("TowerData.TowerUnitSlotsByLevel #" + index);
            }
            var unitList = arr[index];

            //Update slots
            var oldUnitSlots = new List<TowerUnitSlot>(UnitSlots);
            UnitSlots.Clear();
            foreach (var unitSlotConfig in unitList)
            {
				// A new slot starts out bought only when its config is pay-free.
				UnitSlots.Add(new TowerUnitSlot(unitSlotConfig.Id, unitSlotConfig.IsPayFree()));
            }

            //Merge guard data with new slots
            //Hard mode: paid slots with the same price could be in different places in old and new towers
            var paidSlotPriceToken = new List<double>();
            for (var i = 0; i < oldUnitSlots.Count; i++)
            {
                var oldSlot = oldUnitSlots[i];
				// Occupants are matched by position: a user in old slot i moves to new slot i,
				// which is then marked bought.
				if(oldSlot.UserId != null)
				{
					UnitSlots[i].UserId = oldSlot.UserId;
					UnitSlots[i].Bought = true;
				}
				// Each bought paid old slot leaves a token holding its gold price, which the loop
				// below redeems by price rather than by position.
				if (oldSlot.Bought)
                {
					var oldSlotItem = Static.StaticData.Current.TowerData.GetUnitSlotById(oldSlot.SlotId);
					if (oldSlotItem != null && oldSlotItem.IsPaid())
                    {
						paidSlotPriceToken.Add(oldSlotItem.Price.GoldMoney);
                    }
                }
            }
            // Tokens are spent in slot order, one per match: old bought slots priced 10 and 20
            // mark the first new paid slots priced 20 and 10 as bought.
            for (var i = 0; i < UnitSlots.Count; i++)
            {
                if (paidSlotPriceToken.Count == 0)
                {
                    break;
                }
				var item = unitList[i];
				if (item.IsPaid() && paidSlotPriceToken.Contains(item.Price.GoldMoney))
                {
					UnitSlots[i].Bought = true;
					paidSlotPriceToken.Remove(item.Price.GoldMoney);
                }
            }
        }

    }
}
