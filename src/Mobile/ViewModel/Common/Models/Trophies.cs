/*
 * Defines the vocabulary of trophy entries: the Types enum of kinds with a few small related
 * enums, fixed arrays that group kinds, and Parameters, one mutable record holding every field any
 * kind might need. Which Parameters fields matter depends on Trophy, as ToString shows by printing
 * a different field per kind. SetTrophyAmountZero clears an entry's amount and consults
 * TournamentTophyTypesWithIndex to decide whether DoubleValue is cleared as well.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
	public static class Trophies
	{
		//types are ordered. Order is important
		public static readonly Types[] AggressivepackItemsWithTopIndex =
		{
			Types.TimeBoost,
			Types.AutoMoveTroopsBunkerItem,
			Types.IncreasePowerItem,
			Types.TowerBoostItem
		};

		//types are ordered. Order is important
		public static readonly Types[] ItemsWithTopIndex =
		{
			Types.Resources,
			Types.TimeBoost,
			Types.ResourceBoost,
			Types.VipActivator,
			Types.TroopsBoost,
			Types.ConsumptionReduce,
			Types.AutoMoveTroopsBunkerItem,
			Types.IncreasePowerItem,
			Types.Shields,
			Types.TemporalResearcher,
			Types.TemporalBreaker,
			Types.TemporalWorker,
			Types.TowerBoostItem
		};

		/// <summary>
		/// Also consulted by SetTrophyAmountZero: kinds listed here keep their DoubleValue when the
		/// count is cleared.
		/// </summary>
		public static readonly Types[] TournamentTophyTypesWithIndex =
		{
			Types.Resources,
			Types.ResourceBoost,
			Types.VipActivator,
			Types.VipPointsItem,
			Types.TroopsBoost,
			Types.ConsumptionReduce,
			Types.InventoryChest,
			Types.IncreasePowerItem
		};

		public static readonly Types[] DoNotShowValueInTournamentItems = 
		{
			Types.Troops,
			Types.GemChest,
			Types.DragonResources,
			Types.DragonPoints,
			Types.InventoryItem,
			Types.InventoryChest,
			Types.VipPointsItem,
			Types.VipPoints,
			Types.ResetDaily,
			Types.GemSlotKey,
			Types.GemRemoval,
			Types.CancelUnitItem,
			Types.SectorUpgradeItem,
			Types.ConstructionBlocks,
			Types.AdditionalRaidLocationsItem,
			Types.SectorTeleport,
			Types.AllianceCityTeleportItem,
			Types.VipActivator
		};

		public static readonly Types[] ItemsWithValueAndDuration =
		{
			Types.ResourceBoost,
			Types.ConsumptionReduce,
			Types.IncreasePowerItem
		};

		public static readonly Types[] AggressivePacksSpecialItems =
		{
			Types.TemporalBreaker,
			Types.TemporalResearcher,
			Types.TemporalWorker
		};

		/// <summary>
		/// Values up to 45 are explicit. The members after them take 46 onward implicitly, so
		/// inserting a member before them shifts their numbers. The kinds from UnitsUranium on are
		/// only weighed by TrophiesHelper; no reward entry here is built with them.
		/// </summary>
		public enum Types
		{
			Resources = 0,
			Experience = 1,
			Troops = 2,

			ResourceBoost = 3,
			TimeBoost = 4,

			SkillPoints = 5,
			Antigen = 6,

			Worker = 7,

			GlobalQuestBonus = 8,
			PvpPoints = 9,
			Rating = 10,
			VipActivator = 11,
			VipPointsItem = 12,
			VipPoints = 13,

			ConstructionBlocks = 14,
			Robberies = 15,
			TroopsBoost = 16,
			Gem = 17,
			GemChest = 18,
			GemRemoval = 19,
			GemSlotKey = 20,
			TournamentPoints = 21,
			SectorTeleport = 22,
			UpgradePack = 23,
			InventoryItem = 24,
			InventoryChest = 25,
			InventoryKey = 26,

			DiscardSkill = 27,

			SectorUpgradeItem = 28,

			TemporalWorker = 29,
			ConsumptionReduce = 30,

			ResetDaily = 31,

			CancelUnitItem = 32,
			AutoMoveTroopsBunkerItem = 33,
			AdditionalRaidLocationsItem = 34,
			IncreasePowerItem = 35,
			DragonResources = 36,
			DragonPoints = 37,
			AllianceCityTeleportItem = 38,

			AllianceResources = 39,

			Shields = 40,
			AllianceBuffItem = 41,
			AllianceDebuffItem = 42,
			AllianceDebuffProtectionItem = 43,
			AllianceFlagItem = 44,

			AlliancePointsItem = 45,

			TemporalResearcher,
			TemporalBreaker,
			TowerBoostItem,
			SectorSkin,

			/// <summary>
			/// The implicit values continue the count: TemporalResearcher is 46, SectorSkin 49,
			/// UnitsUranium 50 and Money 63.
			/// </summary>
			UnitsUranium,
			UnitsTitanium,
			UnitsFuel,
			Uranium,
			UnitsMoney,
			UnitsGoldMoney,
			Trophy,
			Titanium,
			Fuel,
			Chest,
			SilverChest,
			GoldChest,
			Gold,
			Money
		}

		/// <summary>
		/// Implicit values 0 to 3 in declaration order; Parameters.Rating holds one, and ToString
		/// prints it by name for Rating entries.
		/// </summary>
		public enum RatingTypes
		{
			RatingPointsAttacker,
			RatingPointsDefender,
			RatingPointsRobber,
			RatingPointsRaids
		}

		/// <summary>
		/// Implicit values 0 to 4 in declaration order.
		/// </summary>
		public enum ResouceBoostId
		{
			UraniumBoost,
			TitaniteBoost,
			MoneyBoost,
			AllResBoostShort,
			AllResBoostLong
		}

		/// <summary>
		/// Mutable bag of fields for one trophy entry; only some fields matter for a given Trophy
		/// kind, as ToString shows.
		/// </summary>
		public class Parameters
		{
			public ResourceTypeId Resource;
			public TroopsTypeId Troop;
			public Types Trophy;
			public RatingTypes Rating;
			public double DoubleValue;

			public MessageInventoryItemData InventoryItem;
			public InventoryKeyData InventoryKey;
			public InventoryItemQuestBonus QuestInventoryItem;
			public int DailyQuestKind;

			public int BoostId;
			public int ResourceBoostIndex;
			public int TimeBoostIndex;
			public long Count;
			public string StringValue;
			public long GemId;
			public int TypeId;
			public int GemLevel;
			public bool GemChestCantBeOpen;
			public bool SectorTeleportDirectedType;

			public bool GemActivationAllowed;
			public System.Action<long, int, int> OnGemSelected;
			public long Weight;
			public TournamentStatsType? TournamentType;
			public BlackMarketPackType PackType;
			public UpdateSectorType UpdateSectorType;
			public bool NumberFormatRequired;
			public double Duration;
			public int SelectableId;

			/// <summary>
			/// Nested entries of the same type, so one entry can carry further entries inside it.
			/// </summary>
			public List<Parameters> Selectable;
			public DragonResourceTypeId DragonResource;
			public AllianceResourceType AllianceResourceType;
			public bool IsSquareFormat;
			public List<AllianceCityFlag> Flags;
			public bool IsPositiveValue;
			public int Index;
			public int PromotionOrder;

			public Parameters()
			{
			}

			/// <summary>
			/// Writes the kind name, " : ", then the one field that kind is identified by; kinds
			/// with an empty case or no case end right after the separator. Gem appends GemLevel
			/// and TypeId with nothing between, so level 3 and type 12 print "Gem : 312".
			/// </summary>
			public override string ToString()
			{
				StringBuilder text = new StringBuilder(Trophy.ToString());
				text.Append(" : ");

				switch (Trophy)
				{
					case Types.Resources:
						text.Append(Resource);
						break;
					// Troops prints nothing after the separator, so the troop type does not
					// appear.
					case Types.Troops:
						break;
					case Types.ResourceBoost:
						text.Append(ResourceBoostIndex);
						break;
					case Types.TimeBoost:
						text.Append(TimeBoostIndex);
						break;
					case Types.TowerBoostItem:
						text.Append(StringValue);
						break;
					case Types.Experience:
					case Types.SkillPoints:
					case Types.Antigen:
					case Types.PvpPoints:
					case Types.VipPointsItem:
					case Types.VipPoints:
						text.Append(Count);
						break;
					case Types.Rating:
						text.Append(Rating);
						break;
					case Types.Gem:
						text.Append(GemLevel);
						text.Append(TypeId);
						break;
					case Types.Worker:
						break;
					case Types.GlobalQuestBonus:
						break;
					case Types.VipActivator:
						break;
					case Types.ConstructionBlocks:
						break;
					case Types.Robberies:
						break;
					case Types.TroopsBoost:
						break;
					case Types.GemChest:
						break;
					case Types.GemRemoval:
						break;
					case Types.GemSlotKey:
						break;
					case Types.TournamentPoints:
						break;
					case Types.SectorTeleport:
						break;
					case Types.UpgradePack:
						break;
					case Types.InventoryItem:
						break;
					case Types.InventoryChest:
						break;
					case Types.InventoryKey:
						break;
					case Types.DiscardSkill:
						break;
					case Types.SectorUpgradeItem:
						break;
					case Types.AllianceCityTeleportItem:
						break;
					case Types.Shields:
						break;
				}

				return text.ToString();
			}

			/// <summary>
			/// Count is always reset, but DoubleValue is cleared only for kinds outside
			/// TournamentTophyTypesWithIndex whose Count was positive. Example: Experience with
			/// Count 5 and DoubleValue 2 ends with 0 and 0, while Resources with Count 5 keeps
			/// DoubleValue 2. Any kind with Count 0 keeps its DoubleValue too.
			/// </summary>
			public void SetTrophyAmountZero()
			{
				if (!TournamentTophyTypesWithIndex.Contains(Trophy) && Count > 0)
				{
					DoubleValue = 0;
				}

				Count = 0;
			}
		}
		
		/// <summary>
		/// None is 0, so a default value of this enum means no background.
		/// </summary>
		public enum TrophyBackgroundType
		{
			None = 0,
			Rect = 1,
			Circle = 2,
		}
	}
}
