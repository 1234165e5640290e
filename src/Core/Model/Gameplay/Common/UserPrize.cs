/*
 * Holds a reward bundle read from JSON under short keys, and does value-style arithmetic on it.
 * Merge, Subtract and Scale each work on a Clone of this prize and return that copy. Merge adds
 * another prize's positive amounts. Subtract removes another prize's amounts, clamping most
 * counters at zero. Scale multiplies amounts by a factor and trims lists by count. IsEmpty and the
 * Contain helpers report whether a prize gives anything at all, or gives a given skin, alliance
 * reward or market item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Troops;
using Json;

namespace Assets.Core.Model.Gameplay.Common
{
	/// <summary>
	/// Fields missing from the JSON keep their defaults: 0 for plain counters, and null for
	/// nullable counts, lists, the dictionary and the bundles. The methods below check for those
	/// nulls before use.
	/// </summary>
	public class UserPrize
	{
		[JsonAttribute("i")]
		public int BonusesId;
		[JsonAttribute("r")]
		public Resources Resources;
		[JsonAttribute("ar")]
		public AllianceResources AllianceResources;
		[JsonAttribute("ab")]
		public AllianceTacticsBonuses AllianceTacticsBonuses;
		[JsonAttribute("d")]
		public List<DrawingPart> DrawingParts;
		[JsonAttribute("t")]
		public Troops.Troops Troops;
		[JsonAttribute("e")]
		public long Experience;
		[JsonAttribute("s")]
		public int SkillPoints;
		[JsonAttribute("v")]
		public int VipPoints;
		[JsonAttribute("a")]
		public List<int> ArtifactTypes;
		[JsonAttribute("k")]
		public List<int> SectorSkinTypes;

		/// <summary>
		/// Maps a market item id, the key ContainBlackMarketItem looks up, to a count. Subtract and
		/// Scale drop any key whose count falls to zero.
		/// </summary>
		[JsonAttribute("b")]
		public Dictionary<int, int> BlackMarketItems;

		[JsonAttribute("c")]
		public int ConstructionBlocks;
		[JsonAttribute("w")]
		public int ConstructionWorkers;
		[JsonAttribute("ii")]
		public List<InventoryItemQuestBonus> InventoryItems;
		/// <summary>
		/// Null means the prize gives no mobilizers. Merge and Subtract combine this field only
		/// when it is set, and IsEmpty treats null and 0 alike.
		/// </summary>
		[JsonAttribute("x")]
		public int? Mobilizers;
		[JsonAttribute("z")]
		public int? BonusMiniGameCoin;
		[JsonAttribute("n")]
		public DragonResources DragonResources;
		[JsonAttribute("p")]
		public int? DragonPoints;
		[JsonAttribute("un")]
		public int MinUserCollectedCount;
		[JsonAttribute("ux")]
		public int MaxUserCollectedCount;
		[JsonAttribute("bz")]
		public int FloorBonusValue;
		[JsonAttribute("bn")]
		public int MinBonusValue;
		[JsonAttribute("bs")]
		public int BonusValueStep;
		[JsonAttribute("g")]
		public QuestBonusesWeights Weights;
		/// <summary>
		/// Screws an external building's factory produces; null for any other prize.
		/// </summary>
		[JsonAttribute("es")]
		public int? ExternalBuildingScrews;
		[JsonAttribute("ts")]
		public List<TemporarySkin> TemporarySkins;

		public UserPrize()
		{
		}

		/// <summary>
		/// Returns a copy of this prize with the other prize's rewards added. BonusesId, Weights,
		/// the collected-count bounds and the bonus-value fields come from this prize alone,
		/// because only the fields checked below are combined.
		/// </summary>
		public UserPrize Merge(UserPrize prize)
		{
			UserPrize userPrize = this.Clone();
			// A null prize still yields a copy of this one, whereas Subtract returns null for a
			// null argument.
			if (prize == null)
			{
				return userPrize;
			}
			// Counters are added only when the other prize's value is positive, so a zero or
			// negative amount there leaves this one unchanged.
			if (prize.Experience > 0L)
			{
				userPrize.Experience += prize.Experience;
			}
			// Negative bundles are skipped. When this side has no bundle, an empty one is created
			// first so that Add has a target.
			if (prize.Resources != null && !prize.Resources.IsNegative())
			{
				if (userPrize.Resources == null)
				{
					userPrize.Resources = new Resources();
				}
				userPrize.Resources.Add(prize.Resources);
			}
			if (prize.AllianceResources != null && !prize.AllianceResources.IsNegative())
			{
				if (userPrize.AllianceResources == null)
				{
					userPrize.AllianceResources = new AllianceResources();
				}
				userPrize.AllianceResources.Add(prize.AllianceResources);
			}
			// Lists are appended without removing duplicates, so artifact types [1] merged with
			// [1, 2] give [1, 1, 2].
			if (!EnumerableUtility.IsNullOrEmpty<DrawingPart>(prize.DrawingParts))
			{
				if (userPrize.DrawingParts == null)
				{
					userPrize.DrawingParts = new List<DrawingPart>();
				}
				userPrize.DrawingParts.AddRange(prize.DrawingParts);
			}
			if (prize.Troops != null)
			{
				if (userPrize.Troops == null)
				{
					userPrize.Troops = new Troops.Troops();
				}
				userPrize.Troops.AddTroops(prize.Troops);
			}
			if (prize.SkillPoints > 0)
			{
				userPrize.SkillPoints += prize.SkillPoints;
			}
			if (prize.VipPoints > 0)
			{
				userPrize.VipPoints += prize.VipPoints;
			}
			if (!EnumerableUtility.IsNullOrEmpty<int>(prize.ArtifactTypes))
			{
				if (userPrize.ArtifactTypes == null)
				{
					userPrize.ArtifactTypes = new List<int>();
				}
				userPrize.ArtifactTypes.AddRange(prize.ArtifactTypes);
			}
			if (!EnumerableUtility.IsNullOrEmpty<int>(prize.SectorSkinTypes))
			{
				if (userPrize.SectorSkinTypes == null)
				{
					userPrize.SectorSkinTypes = new List<int>();
				}
				userPrize.SectorSkinTypes.AddRange(prize.SectorSkinTypes);
			}
			if (!EnumerableUtility.IsNullOrEmpty<KeyValuePair<int, int>>(prize.BlackMarketItems))
			{
				if (userPrize.BlackMarketItems == null)
				{
					userPrize.BlackMarketItems = new Dictionary<int, int>();
				}
				// How values under keys present on both sides combine is decided by
				// MergeDictionaries.
				EnumerableUtility.MergeDictionaries(userPrize.BlackMarketItems, prize.BlackMarketItems);
			}
			if (prize.ConstructionBlocks > 0)
			{
				userPrize.ConstructionBlocks += prize.ConstructionBlocks;
			}
			if (prize.ConstructionWorkers > 0)
			{
				userPrize.ConstructionWorkers += prize.ConstructionWorkers;
			}
			if (!EnumerableUtility.IsNullOrEmpty<InventoryItemQuestBonus>(prize.InventoryItems))
			{
				if (userPrize.InventoryItems == null)
				{
					userPrize.InventoryItems = new List<InventoryItemQuestBonus>();
				}
				userPrize.InventoryItems.AddRange(prize.InventoryItems);
			}
			// When both prizes set mobilizers, the values are summed (2 and 3 give 5). When only
			// the other prize sets them, its value is copied. When neither does, the result stays
			// null.
			if (prize.Mobilizers.HasValue)
			{
				if (userPrize.Mobilizers.HasValue)
				{
					UserPrize target = userPrize;
					int? current = target.Mobilizers;
					int? mobilizers;
					if (!current.HasValue)
					{
						mobilizers = null;
					}
					else
					{
						mobilizers = new int?(current.GetValueOrDefault() + prize.Mobilizers.Value);
					}
					target.Mobilizers = mobilizers;
				}
				else
				{
					userPrize.Mobilizers = new int?(prize.Mobilizers.Value);
				}
			}
			if (prize.DragonResources != null && !prize.DragonResources.IsNegative())
			{
				if (userPrize.DragonResources == null)
				{
					userPrize.DragonResources = new DragonResources();
				}
				userPrize.DragonResources.Add(prize.DragonResources);
			}
			// Dragon points follow the same three cases as mobilizers above.
			if (prize.DragonPoints.HasValue)
			{
				if (userPrize.DragonPoints.HasValue)
				{
					UserPrize target = userPrize;
					int? current = target.DragonPoints;
					int? dragonPoints;
					if (!current.HasValue)
					{
						dragonPoints = null;
					}
					else
					{
						dragonPoints = new int?(current.GetValueOrDefault() + prize.DragonPoints.Value);
					}
					target.DragonPoints = dragonPoints;
				}
				else
				{
					userPrize.DragonPoints = new int?(prize.DragonPoints.Value);
				}
			}
			return userPrize;
		}

		/// <summary>
		/// Returns a copy of this prize with the other prize's rewards taken out. A field is
		/// changed only where both prizes carry it; otherwise this prize's value is kept.
		/// </summary>
		public UserPrize Subtract(UserPrize prize)
		{
			// A null argument gives null rather than a copy, so callers must check the result.
			if (prize == null)
			{
				return null;
			}
			UserPrize userPrize = this.Clone();
			// Bundles are subtracted only when both exist and neither is negative.
			if (userPrize.Resources != null && !userPrize.Resources.IsNegative() && prize.Resources != null && !prize.Resources.IsNegative())
			{
				userPrize.Resources.Substract(prize.Resources);
			}
            if (userPrize.AllianceResources != null && !userPrize.AllianceResources.IsNegative() && prize.AllianceResources != null && !prize.AllianceResources.IsNegative())
            {
                userPrize.AllianceResources.Substract(prize.AllianceResources);
            }
            // Filtering drops every element that appears anywhere in the other list, so [1, 1, 2]
            // minus [1] gives [2], not [1, 2].
            if (userPrize.DrawingParts != null && prize.DrawingParts !=null)
            {
                userPrize.DrawingParts = userPrize.DrawingParts.Where(d =>!prize.DrawingParts.Contains(d)).ToList();
            }
            if (userPrize.Troops != null && prize.Troops != null)
			{
				userPrize.Troops.RemoveTroopsSafe(prize.Troops);
			}
            // These counters never go below zero: 5 experience minus 8 gives 0, and 8 minus 5
            // gives 3.
            userPrize.Experience = ((prize.Experience <= userPrize.Experience) ? (userPrize.Experience - prize.Experience) : 0L);
            userPrize.SkillPoints = ((prize.SkillPoints <= userPrize.SkillPoints) ? (userPrize.SkillPoints - prize.SkillPoints) : 0);
            userPrize.VipPoints = ((prize.VipPoints <= userPrize.VipPoints) ? (userPrize.VipPoints - prize.VipPoints) : 0);
            if (userPrize.ArtifactTypes != null && prize.ArtifactTypes != null)
            {
                userPrize.ArtifactTypes = userPrize.ArtifactTypes.Where(a => !prize.ArtifactTypes.Contains(a)).ToList();
            }
            if (userPrize.SectorSkinTypes != null && prize.SectorSkinTypes != null)
            {
                userPrize.SectorSkinTypes = userPrize.SectorSkinTypes.Where(a => !prize.SectorSkinTypes.Contains(a)).ToList();
            }
            // The dictionary is rebuilt, keeping only keys that still have a positive count. For
            // example {7: 3, 9: 2} minus {7: 5, 4: 1} gives {9: 2}: key 7 clamps to 0 and is
            // dropped, and key 4 exists only in the other prize, so it is ignored.
            if (userPrize.BlackMarketItems != null && prize.BlackMarketItems != null)
			{
				Dictionary<int, int> remainingItems = new Dictionary<int, int>();
				foreach (KeyValuePair<int, int> item in userPrize.BlackMarketItems)
				{
					int count = item.Value;
					if (prize.BlackMarketItems.ContainsKey(item.Key))
					{
						int subtractedCount = prize.BlackMarketItems[item.Key];
						count = ((subtractedCount <= item.Value) ? (item.Value - subtractedCount) : 0);
					}
					if (count > 0)
					{
						remainingItems.Add(item.Key, count);
					}
				}
				userPrize.BlackMarketItems = remainingItems;
			}
            userPrize.ConstructionBlocks = ((prize.ConstructionBlocks <= userPrize.ConstructionBlocks) ? (userPrize.ConstructionBlocks - prize.ConstructionBlocks) : 0);
            userPrize.ConstructionWorkers = ((prize.ConstructionWorkers <= userPrize.ConstructionWorkers) ? (userPrize.ConstructionWorkers - prize.ConstructionWorkers) : 0);
            if (userPrize.InventoryItems != null && prize.InventoryItems != null)
            {
                userPrize.InventoryItems = userPrize.InventoryItems.Where(i => !prize.InventoryItems.Contains(i)).ToList();
            }
            // These nullable counts are subtracted only when both sides have a value; otherwise
            // this prize's value is kept as is.
            if (userPrize.Mobilizers.HasValue && prize.Mobilizers.HasValue)
			{
				userPrize.Mobilizers = ((userPrize.Mobilizers.HasValue && prize.Mobilizers.HasValue) ? new int?(userPrize.Mobilizers.Value - prize.Mobilizers.Value) : null);
			}
			if (userPrize.BonusMiniGameCoin.HasValue && prize.BonusMiniGameCoin.HasValue)
			{
				userPrize.BonusMiniGameCoin = ((userPrize.BonusMiniGameCoin.HasValue && prize.BonusMiniGameCoin.HasValue) ? new int?(userPrize.BonusMiniGameCoin.Value - prize.BonusMiniGameCoin.Value) : null);
			}
			// Dragon resources are subtracted whenever both bundles exist, without the negativity
			// checks applied to the other bundles.
			if (userPrize.DragonResources != null && prize.DragonResources != null)
			{
				userPrize.DragonResources.Substract(prize.DragonResources);
			}
			if (userPrize.DragonPoints.HasValue && prize.DragonPoints.HasValue)
			{
				userPrize.DragonPoints = ((userPrize.DragonPoints.HasValue && prize.DragonPoints.HasValue) ? new int?(userPrize.DragonPoints.Value - prize.DragonPoints.Value) : null);
			}
			return userPrize;
		}

		/// <summary>
		/// Builds new lists and a new dictionary, clones the resource and tactics bundles, and
		/// copies the troops through their copy constructor, so the arithmetic methods can change
		/// the copy's containers without touching this prize's. List elements and Weights are
		/// assigned as they are, not cloned.
		/// </summary>
		public UserPrize Clone()
		{
			return new UserPrize
			{
				BonusesId = this.BonusesId,
				Resources = ((this.Resources != null) ? this.Resources.Clone() : null),
				AllianceResources = ((this.AllianceResources != null) ? this.AllianceResources.Clone() : null),
				DrawingParts = ((this.DrawingParts != null) ? new List<DrawingPart>(this.DrawingParts) : null),
				Troops = ((this.Troops != null) ? new Troops.Troops(this.Troops) : null),
				Experience = this.Experience,
                SkillPoints = this.SkillPoints,
                VipPoints = this.VipPoints,
                ArtifactTypes = ((this.ArtifactTypes != null) ? new List<int>(this.ArtifactTypes) : null),
                SectorSkinTypes = ((this.SectorSkinTypes != null) ? this.SectorSkinTypes.ToList() : null),
                BlackMarketItems = ((this.BlackMarketItems != null) ? this.BlackMarketItems.ToDictionary(k => k.Key, k => k.Value) : null),
                ConstructionBlocks = this.ConstructionBlocks,
                ConstructionWorkers = this.ConstructionWorkers,
                InventoryItems = ((this.InventoryItems != null) ? new List<InventoryItemQuestBonus>(this.InventoryItems) : null),
                Mobilizers = this.Mobilizers,
                BonusMiniGameCoin = this.BonusMiniGameCoin,
                AllianceTacticsBonuses = ((this.AllianceTacticsBonuses != null) ? this.AllianceTacticsBonuses.Clone() : null),
                MinUserCollectedCount = this.MinUserCollectedCount,
                MaxUserCollectedCount = this.MaxUserCollectedCount,
                FloorBonusValue = this.FloorBonusValue,
                MinBonusValue = this.MinBonusValue,
                BonusValueStep = this.BonusValueStep,
                Weights = this.Weights,
                DragonResources = ((this.DragonResources != null) ? this.DragonResources.Clone() : null),
                DragonPoints = this.DragonPoints,
                ExternalBuildingScrews = this.ExternalBuildingScrews
            };
		}

		/// <summary>
		/// Resources with a capacity below 1 count as empty, as do negative resource bundles.
		/// Dragon points of zero or below also count as empty.
		/// </summary>
		/// <summary>
		/// The prize gives the sector skin, as a skin or as a temporary skin.
		/// </summary>
		public bool ContainsSkin(int skinTypeId)
		{
			// Checks the permanent skin list first, then any temporary skin with the same type id.
			return (SectorSkinTypes != null && SectorSkinTypes.Contains(skinTypeId)) ||
				(TemporarySkins != null && TemporarySkins.Exists(s => s.SkinTypeId == skinTypeId));
		}

		/// <summary>
		/// Empty means all of the following hold: the counters are exactly 0; the lists and the
		/// dictionary are null or empty; troops have zero capacity; mobilizers are null or 0; and
		/// the tactics bonuses have no buffs, no debuffs and no max debuff number. Because of the
		/// exact-zero checks, Experience of -5 counts as not empty, while a negative dragon
		/// resource bundle counts as empty.
		/// </summary>
		public bool IsEmpty()
		{
			return (this.Resources == null || this.Resources.Capacity() < 1.0 || this.Resources.IsNegative()) && (this.AllianceResources == null || this.AllianceResources.IsEmpty()) && EnumerableUtility.IsNullOrEmpty<DrawingPart>(this.DrawingParts) && (this.Troops == null || this.Troops.Capacity() == 0L) && this.Experience == 0L && this.SkillPoints == 0 && this.VipPoints == 0 && this.ConstructionBlocks == 0 && EnumerableUtility.IsNullOrEmpty<int>(this.ArtifactTypes) && EnumerableUtility.IsNullOrEmpty<int>(this.SectorSkinTypes) && EnumerableUtility.IsNullOrEmpty<KeyValuePair<int, int>>(this.BlackMarketItems) && this.ConstructionWorkers == 0 && EnumerableUtility.IsNullOrEmpty<InventoryItemQuestBonus>(this.InventoryItems) && (!this.Mobilizers.HasValue || this.Mobilizers.Value == 0) && (this.DragonResources == null || this.DragonResources.IsNegative()) && (!this.DragonPoints.HasValue || this.DragonPoints.Value <= 0) && (this.AllianceTacticsBonuses == null || (this.AllianceTacticsBonuses.BuffsCount == 0 && this.AllianceTacticsBonuses.DebuffsCount == 0 && !this.AllianceTacticsBonuses.MaxDebuffsNumber.HasValue));
		}

        public bool ContainAllianceReward()
        {
            // True only when alliance resources exist and their own IsEmpty reports false.
            return AllianceResources != null && !AllianceResources.IsEmpty();
        }

        public bool ContainBlackMarketItem(int blackMarketItemId)
        {
            // Only the key is checked, so an entry whose count is 0 still counts as containing the
            // item.
            return !EnumerableUtility.IsNullOrEmpty(BlackMarketItems) && BlackMarketItems.ContainsKey(blackMarketItemId);
        }

		/// <summary>
		/// Returns a copy with amounts multiplied by coef. Integer counters are cast, which
		/// truncates toward zero: 5 skill points at 0.5 become 2, and 1 becomes 0.
		/// </summary>
		public UserPrize Scale(double coef)
		{
			UserPrize userPrize = this.Clone();
			userPrize.Experience = (long)(userPrize.Experience * coef);
			userPrize.SkillPoints = (int)(userPrize.SkillPoints * coef);
			userPrize.VipPoints = (int)(userPrize.VipPoints * coef);
			userPrize.ConstructionBlocks = (int)(userPrize.ConstructionBlocks * coef);
			userPrize.ConstructionWorkers = (int)(userPrize.ConstructionWorkers * coef);
			if (userPrize.Mobilizers.HasValue)
			{
				UserPrize target = userPrize;
				double? scaledMobilizers;
				if (!target.Mobilizers.HasValue)
				{
					scaledMobilizers = null;
				}
				else
				{
					scaledMobilizers = new double?(target.Mobilizers.Value * coef);
				}
				// For example, 3 mobilizers at 0.5 give 1.5, which truncates to 1. Dragon points
				// below are scaled the same way.
				target.Mobilizers = new int?((int)scaledMobilizers.Value);
			}
			if (userPrize.DragonPoints.HasValue)
			{
				UserPrize target = userPrize;
				double? scaledDragonPoints;
				if (!target.DragonPoints.HasValue)
				{
					scaledDragonPoints = null;
				}
				else
				{
					scaledDragonPoints = new double?(target.DragonPoints.Value * coef);
				}
				target.DragonPoints = new int?((int)scaledDragonPoints.Value);
			}
			// Negative bundles are left unscaled, as in Merge.
			if (userPrize.Resources != null && !userPrize.Resources.IsNegative())
			{
				userPrize.Resources.Scale(coef);
			}
			if (userPrize.AllianceResources != null && !userPrize.AllianceResources.IsNegative())
			{
				userPrize.AllianceResources.Scale(coef);
			}
			if (!EnumerableUtility.IsNullOrEmpty<DrawingPart>(userPrize.DrawingParts))
			{
				// Lists keep their first round(count × coef) items, with halves rounded away from
				// zero: 3 drawing parts at 0.5 keep 2. Take never returns more items than the list
				// holds, so a coef above 1 leaves a list whole rather than growing it.
				userPrize.DrawingParts = userPrize.DrawingParts.Take((int)Math.Round(userPrize.DrawingParts.Count * coef, MidpointRounding.AwayFromZero)).ToList<DrawingPart>();
			}
			if (userPrize.Troops != null)
			{
				userPrize.Troops.ScaleTroops(coef);
			}
			if (!EnumerableUtility.IsNullOrEmpty<int>(userPrize.ArtifactTypes))
			{
				userPrize.ArtifactTypes = userPrize.ArtifactTypes.Take((int)Math.Round(userPrize.ArtifactTypes.Count * coef, MidpointRounding.AwayFromZero)).ToList<int>();
			}
			if (!EnumerableUtility.IsNullOrEmpty<int>(userPrize.SectorSkinTypes))
			{
				userPrize.SectorSkinTypes = userPrize.SectorSkinTypes.Take((int)Math.Round(userPrize.SectorSkinTypes.Count * coef, MidpointRounding.AwayFromZero)).ToList<int>();
			}
			if (!EnumerableUtility.IsNullOrEmpty<KeyValuePair<int, int>>(userPrize.BlackMarketItems))
			{
				Dictionary<int, int> scaledItems = new Dictionary<int, int>();
				foreach (KeyValuePair<int, int> item in userPrize.BlackMarketItems)
				{
					// Each count is truncated, and entries that fall to 0 are dropped: a count of
					// 1 at 0.5 disappears, while 5 at 0.5 becomes 2.
					int count = (int)(item.Value * coef);
					if (count > 0)
					{
						scaledItems.Add(item.Key, count);
					}
				}
				userPrize.BlackMarketItems = scaledItems;
			}
			if (!EnumerableUtility.IsNullOrEmpty<InventoryItemQuestBonus>(userPrize.InventoryItems))
			{
				userPrize.InventoryItems = userPrize.InventoryItems.Take((int)Math.Round(userPrize.InventoryItems.Count * coef, MidpointRounding.AwayFromZero)).ToList<InventoryItemQuestBonus>();
			}
			if (userPrize.DragonResources != null && !userPrize.DragonResources.IsNegative())
			{
				userPrize.DragonResources.Scale(coef);
			}
			return userPrize;
		}
	}
}
