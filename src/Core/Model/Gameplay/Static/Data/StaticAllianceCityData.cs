/*
 * Holds static alliance city settings read from JSON and answers lookups over them. Cache must run
 * after deserialization and before GetTechnologyType, because it builds the id-to-technology map
 * that lookup reads. Cache also collects the distinct nonzero minimum downgrade levels. City level
 * info is read by 1-based level, city state comes from fixed level bands, and resource packs are
 * matched by pack type bits and price.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Core.Model.Common;
	using Assets.Core.Model.Common.Collections;
	using Assets.Core.Model.Common.Localization;
	using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
	using Assets.Core.Model.Gameplay.Common;
	using Json;
	
	public class StaticAllianceCityData
	{
		[JsonAttribute("n")]
		public LocalizedText DefaultName;
		
		[JsonAttribute("t")]
		public List<AllianceCityTechnologyType> TechnologyTypes;
		
		[JsonAttribute("c")]
		public List<AllianceCityLevelInfo> CityLevelInfos;
		
		[JsonAttribute("p")]
		public Resources RenamePrice;
		
		[JsonAttribute("b")]
		public double BonusEffectDelaySeconds;
		
		[JsonAttribute("dc")]
		public double DowngradeReturnResourceCoeff;
		
		[JsonAttribute("duc")]
		public double DowngradeWhenUpgradeReturnResourcesCoeff;
		
		[JsonAttribute("pp")]
		public double AllianceCityProtectionPeriodHours;
		
		[JsonAttribute("tp")]
		public double AllianceCityTeleportationPeriodHours;
		
		[JsonAttribute("dp")]
		public double DowngradeBlockingPeriodHours;
		
		[JsonAttribute("s")]
		public double AllianceCashPriceCrystals;
		
		[JsonAttribute("h")]
		public double AllianceTechPointsPriceCrystals;
		
		[JsonAttribute("m")]
		public double MinimalAllianceAgeDays;
		
		[JsonAttribute("bs")]
		public int CityBlockSize;
		
		[JsonAttribute("ss")]
		public int CitySize;
		
		[JsonAttribute("dl")]
		public int DefaultCityLevel;
		
		[JsonAttribute("mrc")]
		public int MemberRequiredCount;
		
		[JsonAttribute("arp")]
		public List<AllianceResourcesPack> ResourcePacks;
		
		[JsonSkip]
		private Dictionary<int, AllianceCityTechnologyType> _techTypeById;
		
		[JsonSkip]
		public List<int> DowngradeLevels;
		
		public StaticAllianceCityData()
		{
			return;
		}
		
		public void Cache()
		{
			// A null TechnologyTypes gives an empty map, so lookups return null instead of
			// failing; ToDictionary throws on duplicate ids.
			this._techTypeById = (this.TechnologyTypes != null) ? this.TechnologyTypes.ToDictionary(t => t.Id, t => t) : new Dictionary<int, AllianceCityTechnologyType>();
			this.DowngradeLevels = new List<int>();
			// DowngradeLevels keeps first-seen order, treats zero as no downgrade level and adds
			// repeats once: minimums 0, 3, 3, 5 give [3, 5].
			foreach (AllianceCityLevelInfo levelInfo in this.CityLevelInfos)
			{
				if (levelInfo.MinDowngradeLevel != 0 && !this.DowngradeLevels.Contains(levelInfo.MinDowngradeLevel))
				{
					this.DowngradeLevels.Add(levelInfo.MinDowngradeLevel);
				}
			}
		}
		
		public AllianceCityLevelInfo GetCityLevelInfo(int level)
		{
			int index;
			// Levels are 1-based, so level 1 reads index 0; level 0, negatives or levels past the
			// list return null.
			index = level - 1;
			if (0 <= index && index < this.CityLevelInfos.Count)
			{
				return this.CityLevelInfos[index];
			}
			return null;
		}
		
		public AllianceCityTechnologyType GetTechnologyType(int id)
		{
			AllianceCityTechnologyType technologyType;
			this._techTypeById.TryGetValue(id, out technologyType);
			return technologyType;
		}
		
		public int GetCityStateByLevel(int level)
		{
			// Bands of four levels: 0–4 gives 0, 5–8 gives 1, 9–12 gives 2, 13–16 gives 3; every
			// other value, including negatives and 17 upward, gives 4.
			if (level >= 0 && level <= 4)
			{
				return 0;
			}
			if (level >= 5 && level <= 8)
			{
				return 1;
			}
			if (level >= 9 && level <= 12)
			{
				return 2;
			}
			if (level >= 13 && level <= 16)
			{
				return 3;
			}
			return 4;
		}
		
		public AllianceResourcesPack GetResourcePack(Resources price, int type)
		{
			// Needs the pack type, cast to int, to equal type exactly and the price to be equal;
			// the first match wins.
			if (EnumerableUtility.IsNullOrEmpty<AllianceResourcesPack>(this.ResourcePacks))
			{
				return null;
			}
			return this.ResourcePacks.FirstOrDefault(rp => (int)rp.GetPackType() == type && rp.Price.Equals(price));
		}
		
		private List<AllianceResourcesPack> GetResourcePacksByType(AllianceResourcePackType type)
		{
			if (EnumerableUtility.IsNullOrEmpty<AllianceResourcesPack>(this.ResourcePacks))
			{
				return null;
			}
			// Bitwise test: a pack is kept when every bit of type is set in its pack type, so a
			// pack carrying several bits appears in each matching list. No packs gives null rather
			// than an empty list.
			return this.ResourcePacks.Where(rp => (rp.GetPackType() & type) == type).ToList<AllianceResourcesPack>();
		}
		
		public List<AllianceResourcesPack> GetTechPointsPacks()
		{
			return this.GetResourcePacksByType(AllianceResourcePackType.TechPoints);
		}
		
		public List<AllianceResourcesPack> GetCashPacks()
		{
			return this.GetResourcePacksByType(AllianceResourcePackType.Cash);
		}
	}
}
