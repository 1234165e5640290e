/*
 * Turns a trophy item context into its localized description text. GetTrophyItemDescription first
 * switches on the trophy type. For most kinds it picks one of the static key tables and an integer
 * index into it, taken from a context field such as the rating, resource or boost type. A few
 * kinds build their text right away and return. The chosen table is then searched, and a second
 * switch on the same type decides which context values go to the localizer as format arguments. A
 * kind with no table, or an index missing from its table, yields an empty string.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
	/// <summary>
	/// Holds no mutable state. Every table is a read-only static, and the method reads only its
	/// argument, the localizer and, for tournament points, the user's event data.
	/// </summary>
	public static class TrophyDescriptionHelper
	{
		/// <summary>
		/// Keyed by SectorTeleportTypeId: 0 for a random teleport, 1 for a directed one.
		/// </summary>
		private static readonly Dictionary<int, string> SectorTeleportLocalizationKeys = new Dictionary<int, string>
			{
				{ 0, "trophyItems-description-randomSectorTeleport" },
				{ 1, "trophyItems-description-directedSectorTeleport" },
			};

		/// <summary>
		/// Indexed by context.RatingType. A rating type not among these four gives an empty
		/// description.
		/// </summary>
		private static readonly Dictionary<int, string> RaitingLocalizationKeys = new Dictionary<int, string>
			{
				{ (int)RatingTypes.RatingPointsAttacker, "trophyItems-description-ratingPointsAttacker" },
				{ (int)RatingTypes.RatingPointsDefender, "trophyItems-description-ratingPointsDefender" },
				{ (int)RatingTypes.RatingPointsRaids, "trophyItems-description-ratingPointsRaids" },
				{ (int)RatingTypes.RatingPointsRobber, "trophyItems-description-ratingPointsRobber" }
			};

		/// <summary>
		/// Indexed by context.ResourceType, which holds a ResourceTypeId value as an int.
		/// </summary>
		private static readonly Dictionary<int, string> ResourceLocalizationKeys = new Dictionary<int, string>
			{
				{ (int)ResourceTypeId.Money, "trophyItems-description-resources-money" },
				{ (int)ResourceTypeId.Uranium, "trophyItems-description-resources-uranium" },
				{ (int)ResourceTypeId.Titanite, "trophyItems-description-resources-titanite" },
				{ (int)ResourceTypeId.Biochips, "trophyItems-description-resources-biochips" },
				{ (int)ResourceTypeId.GoldMoney, "trophyItems-description-resources-goldMoney" },
				{ (int)ResourceTypeId.BlackCrystals, "trophyItems-description-resources-blackCrystals" },
				{ (int)ResourceTypeId.ConstructionItems, "trophyItems-description-resources-constructionItems" }
			};

		/// <summary>
		/// Indexed by the effect type that ShieldHelper.GetEffectType derives from the black market
		/// item id. Only these two protection effects get text.
		/// </summary>
		private static readonly Dictionary<int, string> ShieldLocalizationKeys = new Dictionary<int, string>
			{
				{ (int)EffectTypeId.UserFullProtection, "trophyItems-description-shieldFullProtection" },
				{ (int)EffectTypeId.UserProtectionIntelligence, "trophyItems-description-shieldIntelligenceProtection" }
			};

		/// <summary>
		/// Indexed by the trophy type itself, for the many kinds whose text depends on nothing else
		/// in the context. VipPoints and VipPointsItem share one key. AllianceCityTeleportItem uses
		/// a controls key rather than a description key.
		/// </summary>
		private static readonly Dictionary<int, string> RegularLocalizationKeys = new Dictionary<int, string>
			{
				{ (int)Types.AllianceBuffItem, "trophyItems-description-allianceBuffItem" },
				{ (int)Types.AllianceDebuffItem, "trophyItems-description-allianceDebuffItem" },
				{ (int)Types.GemChest, "trophyItems-description-gemChest" },
				{ (int)Types.AllianceFlagItem, "trophyItems-description-allianceFlagItem" },
				{ (int)Types.GemSlotKey, "trophyItems-description-slotKey" },
				{ (int)Types.GemRemoval, "trophyItems-description-gemRemoval" },
				{ (int)Types.TimeBoost, "trophyItems-description-timeBoost" },
				{ (int)Types.SkillPoints, "trophyItems-description-skillPoints" },
				{ (int)Types.Worker, "trophyItems-description-worker" },
				{ (int)Types.Experience, "trophyItems-description-experience" },
				{ (int)Types.GlobalQuestBonus, "trophyItems-description-globalQuestBonus" },
				{ (int)Types.PvpPoints, "trophyItems-description-pvpPoints" },
				{ (int)Types.VipActivator, "trophyItems-description-vipActivator" },
				{ (int)Types.VipPoints, "trophyItems-description-vipPoints" },
				{ (int)Types.VipPointsItem, "trophyItems-description-vipPoints" },
				{ (int)Types.ConstructionBlocks, "trophyItems-description-constructionBlocks" },
				{ (int)Types.Robberies, "trophyItems-description-robberies" },
				{ (int)Types.TroopsBoost, "trophyItems-description-troopsBoost" },
				{ (int)Types.Antigen, "trophyItems-description-antigen" },
				{ (int)Types.InventoryItem, "trophyItems-description-inventoryItem" },
				{ (int)Types.InventoryChest, "trophyItems-description-inventoryChest" },
				{ (int)Types.InventoryKey, "trophyItems-description-inventoryKey" },
				{ (int)Types.DiscardSkill, "trophyItems-description-discardSkill" },
				{ (int)Types.TemporalWorker, "trophyItems-description-temporalWorker" },
				{ (int)Types.CancelUnitItem, "trophyItems-description-cancelUnit" },
				{ (int)Types.AutoMoveTroopsBunkerItem, "trophyItems-description-autoMoveTroopsBunker" },
				{ (int)Types.AdditionalRaidLocationsItem, "trophyItems-description-extraRaidLocationItem" },
				{ (int)Types.TemporalResearcher, "trophyItems-description-temporalResearcher" },
				{ (int)Types.AllianceCityTeleportItem, "controls-trophyItem-allianceCityTeleportItem" },
				{ (int)Types.TemporalBreaker, "trophyItems-description-temporalBreaker" },
				{ (int)Types.TowerBoostItem, "trophyItems-description-towerBoostItem" },
                { (int)Types.SectorSkin, "trophyItems-description-SectorSkin" }
			};

		/// <summary>
		/// MoneyBoost uses the "money" key, and both all-resources boosts share the "allRes"
		/// key.
		/// </summary>
		private static readonly Dictionary<int, string> ResourcesBoostLocalizationKeys = new Dictionary<int, string>
			{
				{ (int)ResouceBoostId.UraniumBoost, "trophyItems-description-resourceBoost-uranium" },
				{ (int)ResouceBoostId.TitaniteBoost, "trophyItems-description-resourceBoost-titanite" },
				{ (int)ResouceBoostId.MoneyBoost, "trophyItems-description-resourceBoost-money" },
				{ (int)ResouceBoostId.AllResBoostShort, "trophyItems-description-resourceBoost-allRes" },
				{ (int)ResouceBoostId.AllResBoostLong, "trophyItems-description-resourceBoost-allRes" }
			};

		/// <summary>
		/// Indexed by context.UpgradePackTypeId cast to int.
		/// </summary>
		private static readonly Dictionary<int, string> UpgradePackLocalizationKeys = new Dictionary<int, string>
			{
				{ (int)BlackMarketPackIconType.UpgradeBuilding, "trophyItems-upgradePack-buildings" },
				{ (int)BlackMarketPackIconType.UpgradeTechnology1, "trophyItems-upgradePack-negotiation1" },
				{ (int)BlackMarketPackIconType.UpgradeTechnology2, "trophyItems-upgradePack-negotiation2" }
			};

		/// <summary>
		/// Indexed by context.Params.UpdateSectorType cast to int.
		/// </summary>
		private static readonly Dictionary<int, string> UpdateSectorLocalizationKeys = new Dictionary<int, string>
			{
				{ (int)UpdateSectorType.Rename, "trophyItems-description-renameSectorItem" },
				{ (int)UpdateSectorType.SetAvatar, "trophyItems-description-changeAvatarItem" },
				{ (int)UpdateSectorType.SelectCharacter, "trophyItems-description-selectCharacterItem" },
			};

		/// <summary>
		/// Indexed by context.IconIndex: 1, 2 and 3 select the individual, alliance and VIP reset
		/// texts. Unlike the other tables, this one is public.
		/// </summary>
		public static readonly Dictionary<int, string> ResetDailyLocalizationKeys = new Dictionary<int, string>
			{
				{ 1, "trophyItems-description-resetDailyIndividual" },
				{ 2, "trophyItems-description-resetDailyAlliance" },
				{ 3, "trophyItems-description-resetDailyVip" },
			};

		/// <summary>
		/// Indexed by context.IconIndex for alliance resource trophies, as cash or tech points.
		/// </summary>
		private static readonly Dictionary<int, string> AllianceResourcesLocalizationKeys = new Dictionary<int, string>
			{
				{ (int)AllianceResourceType.Cash, "controls-trophyItem-AllianceResource-cash" },
				{ (int)AllianceResourceType.TechPoints, "controls-trophyItem-AllianceResource-techPoints" },
			};

		/// <summary>
		/// Returns the localized description, or an empty string when the kind or its index has no
		/// text. A null context throws. TrophyType is read with .Value in both switches before any
		/// null check on it.
		/// </summary>
		public static string GetTrophyItemDescription(TrophyItemRegularContext context)
		{
			if (context == null)
			{
				throw new Exception("Cant find TrophyItemContext");
			}

			// These are the two outputs of the first switch: the table to search and the key to
			// look up. Left as null and -1, they make the lookup below fail, so a kind with no
			// case ends in an empty string.
			Dictionary<int, string> localizationKey = null;
			var eId = -1;
			switch ((Types)context.TrophyType.Value)
			{
				case Types.SectorTeleport:
					// Without a teleport type no table is chosen, so the description comes out
					// empty.
					if (context.SectorTeleportTypeId == null)
					{
						break;
					}
					localizationKey = SectorTeleportLocalizationKeys;
					eId = context.SectorTeleportTypeId.Value;
					break;
				case Types.Rating:
					localizationKey = RaitingLocalizationKeys;
					// The index comes straight from the context, so a value outside the table is
					// caught by the TryGetValue check below, not here.
					eId = context.RatingType.Value;
					break;
				case Types.Resources:
					localizationKey = ResourceLocalizationKeys;
					eId = context.ResourceType.Value;
					break;
				case Types.UpgradePack:
					localizationKey = UpgradePackLocalizationKeys;
					eId = (int)context.UpgradePackTypeId;
					break;
				case Types.SectorUpgradeItem:
					localizationKey = UpdateSectorLocalizationKeys;
					eId = (int)context.Params.UpdateSectorType;
					break;

				case Types.ResetDaily:
					localizationKey = ResetDailyLocalizationKeys;
					// Here IconIndex chooses the reset variant rather than an icon.
					eId = context.IconIndex.Value;
					break;

				case Types.ResourceBoost:
					localizationKey = ResourcesBoostLocalizationKeys;
					eId = context.ResourceBoostType.Value;
					break;

				// These cases return directly and skip the table lookup. The icon index is the one
				// of BlackMarketItemHelper.GetIncreasePowerIconIndex; one outside the three groups
				// gives empty text.
				case Types.IncreasePowerItem:
					string localization;
					switch (context.IconIndex.Value)
					{
						case 1:
							localization = "trophyItems-description-increasePowerItem-attack";
							break;

						case 2:
						case 3:
							localization = "trophyItems-description-increasePowerItem-deffence";
							break;

						case 4:
							localization = "trophyItems-description-increasePowerItem-attackAndDefence";
							break;

						default:
							return string.Empty;
					}

					// Info is the only format argument. For example, IconIndex 2 with Info 15
					// formats the defence key with 15.
					return Localizer.Instance.Localize(localization, context.Info.Value);

				case Types.ConsumptionReduce:
					// Returns directly with Duration and then Value as format arguments, so the
					// table lookup is skipped.
					return Localizer.Instance.Localize("trophyItems-description-consumptionReduce_2", context.Duration.Value, context.Value.Value);

				case Types.TournamentPoints:
					// The user is read inside a using block, so it is disposed on every path,
					// including the early return inside it.
					using (var user = AppModel.ReadUserOrUseCurrent())
					{
						// Only the first tournament of the context's tournament type is used. Its
						// bonus text comes from GlobalEventsHelper.
						var activeTournament = user.GlobalEvents.GetFirstTournament((TournamentStatsType)context.TournamentTypeId.Value, false);
						if (activeTournament != null)
						{
							return GlobalEventsHelper.GetBonusDescription(user, activeTournament);
						}
					}
					// If no tournament is found, no table has been chosen, so the text is empty.
					break;

				case Types.Shields:
					if (context.TrophyType != null)
					{
						localizationKey = ShieldLocalizationKeys;
						// The index comes from the black market item, not from a field of the
						// trophy context.
						eId = (int)ShieldHelper.GetEffectType(context.BlackMarketItemId);
					}
					break;

				case Types.AllianceResources:
					if (context.TrophyType != null)
					{
						localizationKey = AllianceResourcesLocalizationKeys;
						// IconIndex is used as the alliance resource type here.
						eId = (int)context.IconIndex;
					}
					break;

				case Types.Experience:
				case Types.AllianceBuffItem:
				case Types.AllianceDebuffItem:
				case Types.AllianceFlagItem:
				case Types.TimeBoost:
				case Types.SkillPoints:
				case Types.Antigen:
				case Types.Worker:
				case Types.GlobalQuestBonus:
				case Types.PvpPoints:
				case Types.VipActivator:
				case Types.VipPointsItem:
				case Types.VipPoints:
				case Types.ConstructionBlocks:
				case Types.Robberies:
				case Types.TroopsBoost:
				case Types.GemChest:
				case Types.GemRemoval:
				case Types.GemSlotKey:
				case Types.InventoryItem:
				case Types.InventoryChest:
				case Types.InventoryKey:
				case Types.DiscardSkill:
				case Types.TemporalWorker:
				case Types.CancelUnitItem:
				case Types.AutoMoveTroopsBunkerItem:
				case Types.AdditionalRaidLocationsItem:
				case Types.AllianceCityTeleportItem:
				case Types.TemporalResearcher:
				case Types.TemporalBreaker:
				case Types.TowerBoostItem:
                case Types.SectorSkin:
					// For every kind in this group, the trophy type itself is the key into
					// RegularLocalizationKeys.
					if (context.TrophyType != null)
					{
						localizationKey = RegularLocalizationKeys;
						eId = context.TrophyType.Value;
					}
					break;
			}

			string localizationKeyValue;

			// Reached only for kinds that break out of the first switch. TryGetValue turns a
			// missing key into an empty string instead of an exception, for example a rating type
			// not among the four listed.
			if (localizationKey == null || !localizationKey.TryGetValue(eId, out localizationKeyValue))
			{
				return string.Empty;
			}

			// Some keys take format arguments. GemChest passes Info, ResourceBoost passes Info and
			// then Duration, and all other kinds pass none.
			switch ((Types)context.TrophyType.Value)
			{
				// GemRemoval, InventoryChest, GemChest and InventoryKey each pass Info as their
				// one format argument.
				case Types.GemRemoval:
					return Localizer.Instance.Localize(localizationKeyValue, context.Info.Value);
				case Types.InventoryChest:
					return Localizer.Instance.Localize(localizationKeyValue, context.Info.Value);
				case Types.GemChest:
					return Localizer.Instance.Localize(localizationKeyValue, context.Info.Value);
				case Types.InventoryKey:
					return Localizer.Instance.Localize(localizationKeyValue, context.Info.Value);
				case Types.ResourceBoost:
					// Info goes first and Duration second. A boost with Info 25 and Duration 3600
					// formats its key with (25, 3600).
					return Localizer.Instance.Localize(localizationKeyValue, context.Info.Value, context.Duration.Value);
				default:
					// Every other kind, including most of the regular table and the rating and
					// resource kinds, is localized with no arguments.
					return Localizer.Instance.Localize(localizationKeyValue);
			}
		}
	}
}
