using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
	/// <summary>
	/// What the shop and the reward lists show for one black market item (titles, icons, periods),
	/// the timed items that are running, and the checks made before an item is bought or used.
	/// </summary>
	public static class BlackMarketItemHelper
	{
		/// <summary>
		/// Shop kinds whose running time GetActiveEffectDuration gives. Effects and VIP are counted
		/// apart from these.
		/// </summary>
		public static readonly BlackMarketItemTypeId[] MyItemsActiveBMItems =
		{
			BlackMarketItemTypeId.ConstructionWorkerItems,
			BlackMarketItemTypeId.ResercherItems,
			BlackMarketItemTypeId.ItemDestroyerItems,
			BlackMarketItemTypeId.ResourceConsumptionItems,
			BlackMarketItemTypeId.ResourceBoostItems
		};

		/// <summary>
		/// The troop-sending values of a boost item: its icon, the speed-up text and the item name.
		/// </summary>
		public class SendingTroopsBoostValues
		{
			public int IconId;
			public string BoostExplanation;
			public string BoostName;
		}

		#region Item kinds

		public static BlackMarketItemTypeId? GetItemType(BlackMarketItem item)
		{
			return item == null ? (BlackMarketItemTypeId?)null : item.ItemTypeId;
		}

		/// <summary>
		/// The single resource a boost raises, or null when it raises none or several (the combined
		/// boosts).
		/// </summary>
		public static ResourceTypeId? GetResourceBoostTypeId(this Resources resources)
		{
			if (resources == null)
			{
				return null;
			}

			var types = new[] { ResourceTypeId.Money, ResourceTypeId.Titanite, ResourceTypeId.Uranium }
				.Where(t => resources.FromType(t) > 0).ToList();
			return types.Count == 1 ? types[0] : (ResourceTypeId?)null;
		}

		public static BlackMarketPackIconType GetBlackMarketPackIconType(BlackMarketPackType packType)
		{
			switch (packType)
			{
				case BlackMarketPackType.UpgradeTechnology1:
					return BlackMarketPackIconType.UpgradeTechnology1;
				case BlackMarketPackType.UpgradeTechnology2:
					return BlackMarketPackIconType.UpgradeTechnology2;
				default:
					return BlackMarketPackIconType.UpgradeBuilding;
			}
		}

		/// <summary>
		/// The alliance mission packs by step; the expired pack ranks with step 2. Other items have
		/// no static bonus type.
		/// </summary>
		public static StaticBonusType? GetStaticBonusType(BlackMarketItemId id)
		{
			switch (id)
			{
				case BlackMarketItemId.StaticBonusPackAllianceMissionStep1:
					return StaticBonusType.Silver;
				case BlackMarketItemId.StaticBonusPackAllianceMissionStep2:
				case BlackMarketItemId.StaticBonusPackAllianceMissionExpired:
					return StaticBonusType.Gold;
				case BlackMarketItemId.StaticBonusPackAllianceMissionStep3:
					return StaticBonusType.Platiunum;
				case BlackMarketItemId.StaticBonusPackAllianceMissionStep4:
					return StaticBonusType.Greatest;
				default:
					return null;
			}
		}

		/// <summary>
		/// Attack bonuses come first, then defence, then the combined bonus; a Black variant shares
		/// the icon of its item.
		/// </summary>
		public static int GetIncreasePowerIconIndex(BlackMarketItemId id)
		{
			switch (id)
			{
				case BlackMarketItemId.EffectUserAttackPowerBonus20P:
				case BlackMarketItemId.EffectUserAttackPowerBonus20PBlack:
					return 1;
				case BlackMarketItemId.EffectUserDefensePowerBonus10P:
				case BlackMarketItemId.EffectUserDefensePowerBonus10PBlack:
					return 2;
				case BlackMarketItemId.EffectUserDefensePowerBonus20P:
				case BlackMarketItemId.EffectUserDefensePowerBonus20PBlack:
					return 3;
				case BlackMarketItemId.EffectUserAttackAndDefensePowerBonus50P7D:
					return 4;
				default:
					return 0;
			}
		}

		public static int GetConsumptionBoostIconId(BlackMarketItem item)
		{
			return TrophiesHelper.GetResourceBoostIconIndex(item.ResourceConsumptionData.Resources.GetResourceTypeId());
		}

		#endregion

		#region Inventory chests and keys

		/// <summary>
		/// Chests and keys are told apart by the factory they need: Barracks 1, motorized infantry
		/// 2, artillery 3 and aerospace 4; any other technology gives 0. Chests and keys share the
		/// numbers.
		/// </summary>
		public static int GetInventoryItemTypeId(TechnologyTypeId technology, bool isChest)
		{
			switch (technology)
			{
				case TechnologyTypeId.Barracks:
					return 1;
				case TechnologyTypeId.MotorizedInfantryFactory:
					return 2;
				case TechnologyTypeId.ArtillerySystemsCenter:
					return 3;
				case TechnologyTypeId.AerospaceComplex:
					return 4;
				default:
					return 0;
			}
		}

		public static string GetInventoryItemText(TechnologyTypeId technology)
		{
			switch (technology)
			{
				case TechnologyTypeId.Barracks:
					return Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeNords");
				case TechnologyTypeId.MotorizedInfantryFactory:
					return Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeOrks");
				case TechnologyTypeId.ArtillerySystemsCenter:
					return Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeElves");
				case TechnologyTypeId.AerospaceComplex:
					return Localizer.Instance.Localize("forms-formHero_inventoryItemSealed_typeDragons");
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// True when the shop sells this user an inventory chest of any factory.
		/// </summary>
		public static bool HaveArtefacts(UserReadGuard user)
		{
			return StaticData.Current.BlackMarketData.InventoryChestsByTechnology.Keys.Any(k => HaveArtefacts(user, k));
		}

		/// <summary>
		/// True when the shop sells this user an inventory chest of the given factory.
		/// </summary>
		public static bool HaveArtefacts(UserReadGuard user, int technologyTypeId)
		{
			List<BlackMarketItem> chests;
			return StaticData.Current.BlackMarketData.InventoryChestsByTechnology.TryGetValue(technologyTypeId, out chests)
				&& chests.Any(i => i.HasPrice && i.GetPrice(user) != null);
		}

		#endregion

		#region Titles

		/// <summary>
		/// A period as a player reads it: two units at most and days rather than weeks, e.g. "30d"
		/// or "1h 30m".
		/// </summary>
		public static string GetUsualPeriodString(this TimeSpan time)
		{
			return time.GetDateTimeString(DateFormatModes.Short, ignoreWeeks: true);
		}

		/// <summary>
		/// The period of a consumption boost, given in seconds.
		/// </summary>
		public static string GetBoostTitle(double seconds)
		{
			return TimeSpan.FromSeconds(seconds).GetUsualPeriodString();
		}

		/// <summary>
		/// The time a construction boost takes off; empty for an item that is no such boost.
		/// </summary>
		public static string GetConstructionTimeAcceleration(BlackMarketItem item)
		{
			if (item == null || item.BoostData == null)
			{
				return string.Empty;
			}
			return TimeSpan.FromSeconds(item.BoostData.TimeSeconds).GetDateTimeString(DateFormatModes.Full);
		}

		/// <summary>
		/// The percentage a resource boost adds; empty for an item that is no such boost.
		/// </summary>
		public static string GetResourceBoostTitle(BlackMarketItem item)
		{
			if (item == null || item.ResourcesBoostData == null)
			{
				return string.Empty;
			}
			return Localizer.Instance.Localize("forms-global-variableWithPercentage", item.ResourcesBoostData.Resources.GetAny());
		}

		/// <summary>
		/// Null for a boost that doesn't speed up sending troops. The speed-up is shown as the share
		/// of the travel time taken off: a coefficient of 0.75 shows 25%.
		/// </summary>
		public static SendingTroopsBoostValues GetSendingTroopsBoostValues(BlackMarketItem item)
		{
			if (item == null || item.BoostData == null || item.BoostData.SpeedUpCoeficient <= 0)
			{
				return null;
			}

			var explanation = Localizer.Instance.Localize("forms-global-variableWithPercentage",
				(int)((1 - item.BoostData.SpeedUpCoeficient) * 100));
			return new SendingTroopsBoostValues
			{
				IconId = TrophiesHelper.GetTroopsBoosIconIndex(item.BoostData.SpeedUpCoeficient),
				BoostExplanation = explanation,
				BoostName = Localizer.Instance.Localize("controls-trophyItem-troopBoosterInfo", explanation)
			};
		}

		#endregion

		#region Running items

		/// <summary>
		/// The first of the given effect types that is active on this user, in array order.
		/// </summary>
		public static EffectItem GetActiveEffectItem(this UserReadGuard user, EffectTypeId[] effectTypes)
		{
			foreach (var type in effectTypes)
			{
				var effect = user.Effect.GetActiveEffectForCurrentUser(type);
				if (effect != null)
				{
					return effect;
				}
			}
			return null;
		}

		/// <summary>
		/// The name of the first black market item that grants the effect's type; empty when none
		/// does.
		/// </summary>
		public static string GetEffectName(this EffectItem effect)
		{
			var items = StaticData.Current.BlackMarketData.Items;
			var item = items == null ? null : items.FirstOrDefault(i => i.EffectData != null && i.EffectData.TypeId == effect.TypeId);
			return item == null ? string.Empty : item.Name.Value;
		}

		/// <summary>
		/// True when the shop sells an item of this kind, that is one with a price.
		/// </summary>
		public static bool CheckBlackMarketItemInProducts(this UserReadGuard user, BlackMarketItemTypeId bmTypeId)
		{
			List<BlackMarketItem> items;
			return StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId.TryGetValue((int)bmTypeId, out items)
				&& items.Any(i => i.HasPrice);
		}

		/// <summary>
		/// When the running item of this kind that ends first ends; null when none runs.
		/// </summary>
		public static DateTime? GetActiveEffectDuration(UserReadGuard user, BlackMarketItemTypeId bmTypeId)
		{
			var data = user.ConstructionData;
			IEnumerable<DateTime> ends;
			switch (bmTypeId)
			{
				case BlackMarketItemTypeId.ConstructionWorkerItems:
					ends = data.AdditionalWorkersExpireDateTimes;
					break;
				case BlackMarketItemTypeId.ResercherItems:
					ends = data.AdditionalResearchersExpireDateTimes;
					break;
				case BlackMarketItemTypeId.ItemDestroyerItems:
					ends = data.AdditionalInvenoryDestroyerExpireDateTimes;
					break;
				case BlackMarketItemTypeId.ResourceConsumptionItems:
					var consumptionBoost = data.GetActiveConsumptionBonusBoost();
					ends = consumptionBoost == null ? null : new[] { consumptionBoost.Until };
					break;
				case BlackMarketItemTypeId.ResourceBoostItems:
					ends = data.ResourceMiningBoosts == null ? null : data.ResourceMiningBoosts.Select(b => b.Until);
					break;
				case BlackMarketItemTypeId.VipActivatorItems:
					ends = user.Vip.ActiveState == null ? null : new[] { user.Vip.ActiveState.EndTime };
					break;
				default:
					ends = null;
					break;
			}

			if (ends == null)
			{
				return null;
			}
			var now = user.Normalization.Time;
			var running = ends.Where(end => end > now).ToList();
			return running.Count == 0 ? (DateTime?)null : running.Min();
		}

		/// <summary>
		/// The time left on a running item, empty when nothing runs. For effects the given effect
		/// counts, else the first active one of effectTypes.
		/// </summary>
		public static string GetActiveEffectDurationString(this UserReadGuard user, BlackMarketItemTypeId bmTypeId,
			EffectItem effect = null, EffectTypeId[] effectTypes = null, DateFormatModes mode = DateFormatModes.Full)
		{
			DateTime? end;
			if (bmTypeId == BlackMarketItemTypeId.EffectItems)
			{
				if (effect == null && effectTypes != null)
				{
					effect = user.GetActiveEffectItem(effectTypes);
				}
				end = effect == null || effect.ActiveState == null ? (DateTime?)null : effect.ActiveState.Until;
			}
			else
			{
				end = GetActiveEffectDuration(user, bmTypeId);
			}

			if (end == null || end.Value <= user.Normalization.Time)
			{
				return string.Empty;
			}
			return (end.Value - user.Normalization.Time).GetDateTimeString(mode);
		}

		public static bool CheckIfActive(UserReadGuard user)
		{
			return user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserAutoMoveTroopsBunker);
		}

		/// <summary>
		/// Troops can be hidden longer when the sector has a working bunker and the user holds an
		/// auto-hide item.
		/// </summary>
		public static bool IsAutoHideProlongable(UserReadGuard user)
		{
			return user.Sector.HasActiveBunker()
				&& BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.OwnItemsOnly).Any();
		}

		#endregion

		#region Checks

		public static bool IsSkillsDiscardItemEnabled()
		{
			return StaticData.Current.BlackMarketData.GetType(BlackMarketItemId.SkillPointsDiscard) != null;
		}

		/// <summary>
		/// Extra raid locations are offered once today's new locations are used up.
		/// </summary>
		public static bool ValidateAditionalLocationsItemDisplay(UserReadGuard user)
		{
			return user.Raids.IsLocationsLimitExceeded;
		}

		public static bool ValidateAdditionalRobberyItemUsage(UserReadGuard user)
		{
			return ValidateAditionalLocationsItemDisplay(user);
		}

		/// <summary>
		/// False, with the missing resources popup open, when the user can't pay this amount.
		/// </summary>
		public static bool CheckPrice(ResourceTypeId resourceType, int price)
		{
			return !MiniBankHelper.TryOpenMissingResourcesPopup(Resources.FromType(resourceType, price));
		}

		/// <summary>
		/// What count packs of this item would put above the storage limits (and, for construction
		/// points, above the blocks still allowed), with a message naming each overflow, e.g. "200
		/// Uranium". Null when nothing overflows.
		/// </summary>
		public static LostResourcesParams CheckStoreCapacity(UserReadGuard user, BlackMarketItem item, int count, bool constructionPoints)
		{
			var lost = new Resources();
			var messages = new List<string>();
			if (item.ResourcesData != null)
			{
				var raw = user.Resources.Raw;
				var limit = user.Resources.ResourcesLimit;
				foreach (var type in new[] { ResourceTypeId.Money, ResourceTypeId.Uranium, ResourceTypeId.Titanite, ResourceTypeId.Biochips })
				{
					var gained = item.ResourcesData.Resources.FromType(type) * count;
					var overflow = raw.FromType(type) + gained - limit.FromType(type);
					if (gained > 0 && overflow > 0)
					{
						lost.Add(Resources.FromType(type, overflow));
						messages.Add(GetLostText(type, overflow));
					}
				}
			}

			if (constructionPoints)
			{
				var overflow = item.ConstructionPointsData.ConstructionPoints * count - user.Invitation.GetLeftConstructionBlocks();
				if (overflow > 0)
				{
					lost.ConstructionItems += overflow;
					messages.Add(GetLostText(ResourceTypeId.ConstructionItems, overflow));
				}
			}

			return messages.Count == 0 ? null : new LostResourcesParams
			{
				Res = lost,
				Message = string.Join(", ", messages.ToArray())
			};
		}

		private static string GetLostText(ResourceTypeId type, double amount)
		{
			string key;
			switch (type)
			{
				case ResourceTypeId.Money:
					key = "forms-radar-resourceType-money";
					break;
				case ResourceTypeId.Uranium:
					key = "forms-radar-resourceType-uranium";
					break;
				case ResourceTypeId.Titanite:
					key = "forms-radar-resourceType-titanite";
					break;
				case ResourceTypeId.Biochips:
					key = "forms-radar-resourceType-biochips";
					break;
				default:
					key = "forms-radar-resourceType-constructionItems";
					break;
			}
			return string.Format("{0} {1}", (int)amount, Localizer.Instance.Localize(key));
		}

		#endregion
	}
}
