/*
 * Holds static black market settings and items read from JSON, plus indexes built over Items.
 * Cache must run after deserialization and before GetType. It fills the id map, the worker-item id
 * lists, inventory keys grouped by required technology and rareness, and inventory chests grouped
 * by required technology. BlackMarketItemsByTypeId is built lazily on first read and then kept, so
 * later changes to Items do not show in it. The constructor sets default troop and drawing daily
 * purchase limits before deserialization.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using System;
	using System.Collections.Generic;
	using Assets.Core.Model.Gameplay.Common;
	using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
	using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
	using Json;
	
	public class StaticBlackMarketData
	{
		[JsonAttribute("l")]
		public Dictionary<int, int> TotalLimitByDefensiveBuildingTypeId;
		
		[JsonAttribute("tc")]
		public int TroopsPurchasesDailyLimit;
		
		[JsonAttribute("sc")]
		public int StrategyTroopsPurchasesDailyLimit;
		
		[JsonAttribute("dc")]
		public int DrawingsPurchasesDailyLimit;
		
		[JsonAttribute("bc")]
		public int BuildingsPurchasesDailyLimit;
		
		[JsonAttribute("ls")]
		public int StrategyTroopsMinimalUserLevel;
		
		[JsonAttribute("lt")]
		public int TroopsMinimalUserLevel;
		
		[JsonAttribute("ld")]
		public int DrawingsMinimalUserLevel;
		
		[JsonAttribute("lb")]
		public int BuildingsMinimalUserLevel;
		
		[JsonAttribute("lm")]
		public int MissilesMinimalUserLevel;
		
		[JsonAttribute("t")]
		public Dictionary<int, int> PriceByTechnologyId;
		
		[JsonAttribute("a")]
		public BlackMarketTroopsType[] TroopTypes;
		
		[JsonAttribute("b")]
		public int[][] DefensiveBuildingTypeIdsByLevel;
		
		[JsonAttribute("cd")]
		public List<int> ClosedDrawingsTechnologyIds;
		
		[JsonAttribute("cc")]
		public List<CaravansCapacityBoostType> CaravansCapacityBoosts;
		
		[JsonAttribute("eu")]
		public List<ExtraFavoriteUsersBoostType> ExtraFavoriteUsersBoosts;
		
		[JsonAttribute("rc")]
		public List<ResourceConsumptionBonusBoostType> ResourceConsumptionBoosts;
		
		[JsonAttribute("s")]
		public int SkillPointBlackCrystalPrice;
		
		[JsonAttribute("i")]
		public List<BlackMarketItem> Items;
		
		[JsonAttribute("il")]
		public Dictionary<int, int> ItemsPerLevel;
		
		[JsonAttribute("fp")]
		public Dictionary<int, UserPrize> StaticBonusPacks;
		
		[JsonAttribute("dp")]
		public double DiscountPercent;
		
		[JsonSkip]
		private Dictionary<int, BlackMarketItem> _itemById;
		
		[JsonSkip]
		public List<int> AdditionalBuildWorkersIds;
		
		[JsonSkip]
		public List<int> AdditionalReserchWorkersIds;
		
		[JsonSkip]
		public List<int> AdditionalDestroyWorkersIds;
		
		[JsonSkip]
		public Dictionary<int, Dictionary<int, BlackMarketItem>> InventoryKeyByTierAndRareness;
		
		[JsonSkip]
		public Dictionary<int, List<BlackMarketItem>> InventoryChestsByTechnology;
		
		[JsonSkip]
		private Dictionary<int, List<BlackMarketItem>> _blackMarketItemsByTypeId;
		
		public StaticBlackMarketData()
		{
			// 0x14 is 20, assigned in the constructor, which runs before any JSON values are
			// applied.
			this.TroopsPurchasesDailyLimit = 0x14;
			this.DrawingsPurchasesDailyLimit = 0x14;
			return;
		}
		
		public Dictionary<int, List<BlackMarketItem>> BlackMarketItemsByTypeId
		{
			get
			{
				// On the first read this builds the dictionary from the current Items; later reads
				// return that same instance.
				return (this._blackMarketItemsByTypeId == null) ? (this._blackMarketItemsByTypeId = this.CreateTypeIdsDictionary()) : this._blackMarketItemsByTypeId;
			}
		}
		
		public BlackMarketItem GetType(BlackMarketItemId typeId)
		{
			// The enum overload casts to the int id and delegates to the int overload.
			return this.GetType((int)typeId);
		}
		
		public BlackMarketItem GetType(int typeId)
		{
			BlackMarketItem blackMarketItem;
			// An unknown id gives null. _itemById stays null until Cache runs, so calling this
			// before Cache throws.
			this._itemById.TryGetValue(typeId, out blackMarketItem);
			return blackMarketItem;
		}
		
		private int GetInventoryChestRequiredTechnology(BlackMarketItemId typeId)
		{
			// Maps each tier's three rareness chest ids to one technology id per tier. Any other
			// id throws ArgumentException, and Cache calls this only for items flagged as
			// inventory chests.
			switch (typeId)
			{
				case BlackMarketItemId.InventoryChestTier1Uncommon:
				case BlackMarketItemId.InventoryChestTier1Rare:
				case BlackMarketItemId.InventoryChestTier1Epic:
				{
					return 1058;
				}
				
				case BlackMarketItemId.InventoryChestTier2Uncommon:
				case BlackMarketItemId.InventoryChestTier2Rare:
				case BlackMarketItemId.InventoryChestTier2Epic:
				{
					return 1062;
				}
				
				case BlackMarketItemId.InventoryChestTier3Uncommon:
				case BlackMarketItemId.InventoryChestTier3Rare:
				case BlackMarketItemId.InventoryChestTier3Epic:
				{
					return 1065;
				}
				
				case BlackMarketItemId.InventoryChestTier4Uncommon:
				case BlackMarketItemId.InventoryChestTier4Rare:
				case BlackMarketItemId.InventoryChestTier4Epic:
				{
					return 1070;
				}
			}
			throw new ArgumentException("Unknown tier for inventory chest");
		}
		
		public void Cache()
		{
			int technologyId;
			InventoryItemRareness rareness;
			int reqTechnology;
			// Every index is recreated here, so a second Cache call rebuilds from scratch instead
			// of adding entries twice.
			this._itemById = new Dictionary<int, BlackMarketItem>();
			this.InventoryKeyByTierAndRareness = new Dictionary<int, Dictionary<int, BlackMarketItem>>();
			this.InventoryChestsByTechnology = new Dictionary<int, List<BlackMarketItem>>();
			this.AdditionalBuildWorkersIds = new List<int>();
			this.AdditionalReserchWorkersIds = new List<int>();
			this.AdditionalDestroyWorkersIds = new List<int>();
			foreach (BlackMarketItem sourceItem in this.Items)
			{
				// Dictionary.Add throws on a duplicate item id, which stops the rest of the build.
				this._itemById.Add(sourceItem.Id, sourceItem);
				// One item can land in several worker lists if it carries more than one kind of
				// worker data.
				if (sourceItem.ConstructionWorkersData != null)
				{
					this.AdditionalBuildWorkersIds.Add(sourceItem.Id);
				}
				if (sourceItem.ResearcherData != null)
				{
					this.AdditionalReserchWorkersIds.Add(sourceItem.Id);
				}
				if (sourceItem.InventoryItemDestroyerData != null)
				{
					this.AdditionalDestroyWorkersIds.Add(sourceItem.Id);
				}
				// Non-complex keys are grouped by required technology, then by rareness, and a
				// second key with the same pair makes the inner Add throw. Complex keys fall
				// through to the chest check below.
				if (sourceItem.InventoryKeyData != null && !sourceItem.IsComplex)
				{
					technologyId = sourceItem.InventoryKeyData.RequiredTechnology;
					rareness = sourceItem.InventoryKeyData.Rareness;
					if (!this.InventoryKeyByTierAndRareness.ContainsKey(technologyId))
					{
						this.InventoryKeyByTierAndRareness.Add(technologyId, new Dictionary<int, BlackMarketItem> { { (int)rareness, sourceItem } });
					}
					else
					{
						this.InventoryKeyByTierAndRareness[technologyId].Add((int)rareness, sourceItem);
					}
				}
				else if (sourceItem.IsInventoryChestItem)
				{
					// Chests are grouped by their tier technology, so a chest id outside the
					// twelve cases listed in GetInventoryChestRequiredTechnology throws here.
					reqTechnology = this.GetInventoryChestRequiredTechnology((BlackMarketItemId)sourceItem.Id);
					if (!this.InventoryChestsByTechnology.ContainsKey(reqTechnology))
					{
						this.InventoryChestsByTechnology.Add(reqTechnology, new List<BlackMarketItem> { sourceItem });
					}
					else
					{
						this.InventoryChestsByTechnology[reqTechnology].Add(sourceItem);
					}
				}
			}
		}
		
		private Dictionary<int, List<BlackMarketItem>> CreateTypeIdsDictionary()
		{
			Dictionary<int, List<BlackMarketItem>> dictionary;
			dictionary = new Dictionary<int, List<BlackMarketItem>>();
			// Every BlackMarketItemTypeId value gets a list first, so a type with no items maps to
			// an empty list. An item whose ItemTypeId is not a defined enum value throws
			// KeyNotFoundException.
			foreach (int typeId in Enum.GetValues(typeof(BlackMarketItemTypeId)))
			{
				dictionary.Add(typeId, new List<BlackMarketItem>());
			}
			foreach (BlackMarketItem item in this.Items)
			{
				dictionary[(int)item.ItemTypeId].Add(item);
			}
			return dictionary;
		}
	}
}
