/*
 * Defines the data that describes external building types, their levels, prices, bonuses and robot
 * info, all mapped to JSON fields with short attribute names. ExternalBuildingPrice also provides
 * the arithmetic that the commands use to charge, compare and refund the screws-plus-resources
 * cost of a building.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings {
	using System;
	using System.Collections.Generic;

	using Assets.Core.Model.Common.Localization;
	using Assets.Core.Model.Gameplay.Common;
	using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Assets.Core.Model.Gameplay.Troops;

	using Json;

	public class ExternalBuildingType {
		[JsonAttribute("n")]
		public LocalizedText Name;
		[JsonAttribute("d")]
		public LocalizedText Description;
		[JsonAttribute("e")]
		public LocalizedText ExtendedDescription;
		[JsonAttribute("t")]
		public ExternalBuildingTypeId TypeId;
		[JsonAttribute("r")]
		public Int32 UserLevelRequired;
		/// <summary>
		/// Entry i describes level i + 1. The upgrade command reads index Level for the next level,
		/// while revive and deploy read Level - 1 for the current one. The count is therefore the
		/// maximum level.
		/// </summary>
		[JsonAttribute("l")]
		public List<ExternalBuildingLevelInfo> LevelInfos;

		public ExternalBuildingType() {}
	}

	public class ExternalBuildingLevelInfo {
		[JsonAttribute("r")]
		public List<RequiredObject> RequiredObjects;
		[JsonAttribute("c")]
		public Double ConstructionMinutes;
		[JsonAttribute("p")]
		public ExternalBuildingPrice Price;
		[JsonAttribute("d")]
		public Double ScrewsForDestruction;
		/// <summary>
		/// Used for both revival and deployment time, as opposed to ConstructionMinutes, which is
		/// used for upgrades.
		/// </summary>
		[JsonAttribute("m")]
		public Double ReviveMinutes;
		[JsonAttribute("t")]
		public ExternalBuildingTroopsBonus TroopsBonus;
		[JsonAttribute("b")]
		public ExternalBuildingPrizeBonus PrizeBonus;
		[JsonAttribute("s")]
		public Resources Resources;
		[JsonAttribute("w")]
		public RobotInfo RobotInfo;
		public ExternalBuildingLevelInfo() {}
	}

	public class ExternalBuildingPrizeBonus {
		[JsonAttribute("u")]
		public UserPrize Prize;
		/// <summary>
		/// A null value means there is no cap for the bonus factories.
		/// </summary>
		[JsonAttribute("l")]
		public Int32? CountLimit;
		[JsonAttribute("m")]
		public Double ConstructionMinutes;
		public ExternalBuildingPrizeBonus() {}
	}

	public class ExternalBuildingPrice {
		[JsonAttribute("s")]
		public Double Screws;
		[JsonAttribute("r")]
		public Resources Resources;

		public ExternalBuildingPrice(Double screws, Resources resources) {
			this.Screws = screws;
			this.Resources = resources;
		}

		public ExternalBuildingPrice() {}

		/// <summary>
		/// Equal only when both the screws and the resources match. Upgrade uses this to decide
		/// whether any refund is needed.
		/// </summary>
		public bool Equals(ExternalBuildingPrice other) {
			return this.Resources.Equals(other.Resources) && this.Screws == other.Screws;
		}

		/// <summary>
		/// Changes this instance in place and returns it, so calls can be chained. Call Clone first
		/// to keep the original unchanged.
		/// </summary>
		public ExternalBuildingPrice Add(ExternalBuildingPrice other) {
			this.Resources.Add(other.Resources);
			this.Screws += other.Screws;
			return this;
		}

		/// <summary>
		/// Changes this instance in place. For example, 100 screws minus 80 leaves this price at
		/// 20.
		/// </summary>
		public ExternalBuildingPrice Substract(ExternalBuildingPrice other) {
			this.Resources.Substract(other.Resources);
			this.Screws -= other.Screws;
			return this;
		}

		/// <summary>
		/// Copies the resources through Resources.Clone, so that arithmetic on the copy works on
		/// its own Resources object.
		/// </summary>
		public ExternalBuildingPrice Clone() {
			var clone = new ExternalBuildingPrice();
			clone.Resources = this.Resources.Clone();
			clone.Screws = this.Screws;
			return clone;
		}
	}

	public class RobotInfo {
		[JsonAttribute("t")]
		public TroopsTypeId TroopsTypeId;
		[JsonAttribute("d")]
		public Double DefensiveBonus;
		public RobotInfo(TroopsTypeId troopsTypeId, Double defensiveBonus) {
			this.TroopsTypeId = troopsTypeId;
			this.DefensiveBonus = defensiveBonus;
		}
	}

	public class ExternalBuildingTroopsBonus {
		[JsonAttribute("a")]
		public Dictionary<int, int> AttackBonus;
		[JsonAttribute("d")]
		public Dictionary<int, int> DefenceBonus;
		[JsonAttribute("s")]
		public Dictionary<int, int> SpeedBonus;

		public ExternalBuildingTroopsBonus() {}
	}
}
