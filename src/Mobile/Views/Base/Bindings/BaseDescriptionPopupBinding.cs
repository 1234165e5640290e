/*
 * Turns a bound view-model context into a popup when the control is clicked. Bind resolves the
 * context from _path, descending to an inner context when the path has masters. OnClick first runs
 * ConfigureParameters, which fills Description and the _canClick gate for the selected Popup kind.
 * OpenPopup then dispatches to one of the abstract open methods that subclasses implement. Trophy
 * descriptions come from static tables that map an integer subtype to a localization key, and the
 * trophy type picks the table. ClosePopup uses the same dispatch to pick a close method and runs
 * when the object is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Forms.RanksPermissions;
using Assets.Mobile.ViewModel.Base.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Core.Model.Common;
using Assets.Core.Views.Base.Common.Animations;

namespace Assets.Mobile.Views.Base.Bindings
{
	public abstract class BaseDescriptionPopupBinding : Assets.Core.Views.Base.Common.Bindings.Core.BaseBinding
	{
		/// <summary>
		/// One logger for the declaring type, shared by every subclass instance because the field
		/// is static.
		/// </summary>
		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Every table is keyed by an enum value cast to int, so GetTrophyItemDescription can look
		/// up any of them with one int; a key missing from a table yields an empty description,
		/// which turns clicking off.
		/// </summary>
		private static readonly Dictionary<int, string> RaitingLocalizationKeys = new Dictionary<int, string>
		{
			{(int) RatingTypes.RatingPointsAttacker, "trophyItems-description-ratingPointsAttacker"},
			{(int) RatingTypes.RatingPointsDefender, "trophyItems-description-ratingPointsDefender"},
			{(int) RatingTypes.RatingPointsRaids, "trophyItems-description-ratingPointsRaids"},
			{(int) RatingTypes.RatingPointsRobber, "trophyItems-description-ratingPointsRobber"}
		};

		private static readonly Dictionary<int, string> ResourceLocalizationKeys = new Dictionary<int, string>
		{
			{(int) ResourceTypeId.Money, "trophyItems-description-resources-money"},
			{(int) ResourceTypeId.Uranium, "trophyItems-description-resources-uranium"},
			{(int) ResourceTypeId.Titanite, "trophyItems-description-resources-titanite"},
			{(int) ResourceTypeId.Biochips, "trophyItems-description-resources-biochips"},
			{(int) ResourceTypeId.GoldMoney, "trophyItems-description-resources-goldMoney"},
			{(int) ResourceTypeId.BlackCrystals, "trophyItems-description-resources-blackCrystals"},
			{(int) ResourceTypeId.ConstructionItems, "trophyItems-description-resources-constructionItems"}
		};

		private static readonly Dictionary<int, string> ShieldLocalizationKeys = new Dictionary<int, string>
		{
			{(int)EffectTypeId.UserFullProtection, "trophyItems-description-shieldFullProtection"},
			{(int)EffectTypeId.UserProtectionIntelligence, "trophyItems-description-shieldIntelligenceProtection"}
		};

		/// <summary>
		/// Keyed by the trophy type itself rather than a subtype; VipPoints and VipPointsItem share
		/// one key.
		/// </summary>
		private static readonly Dictionary<int, string> RegularLocalizationKeys = new Dictionary<int, string>
		{
			{(int) Types.AllianceBuffItem, "trophyItems-description-allianceBuffItem"},
			{(int) Types.AllianceDebuffItem, "trophyItems-description-allianceDebuffItem"},
			{(int) Types.GemChest, "trophyItems-description-gemChest"},
			{(int) Types.AllianceFlagItem, "trophyItems-description-allianceFlagItem"},
			{(int) Types.GemSlotKey, "trophyItems-description-slotKey"},
			{(int) Types.GemRemoval, "trophyItems-description-gemRemoval"},
			{(int) Types.TimeBoost, "trophyItems-description-timeBoost"},
			{(int) Types.SkillPoints, "trophyItems-description-skillPoints"},
			{(int) Types.Worker, "trophyItems-description-worker"},
			{(int) Types.Experience, "trophyItems-description-experience"},
			{(int) Types.GlobalQuestBonus, "trophyItems-description-globalQuestBonus"},
			{(int) Types.PvpPoints, "trophyItems-description-pvpPoints"},
			{(int) Types.VipActivator, "trophyItems-description-vipActivator"},
			{(int) Types.VipPoints, "trophyItems-description-vipPoints"},
			{(int) Types.VipPointsItem, "trophyItems-description-vipPoints"},
			{(int) Types.ConstructionBlocks, "trophyItems-description-constructionBlocks"},
			{(int) Types.Robberies, "trophyItems-description-robberies"},
			{(int) Types.TroopsBoost, "trophyItems-description-troopsBoost"},
			{(int) Types.Antigen, "trophyItems-description-antigen"},
			{(int) Types.InventoryItem, "trophyItems-description-inventoryItem"},
			{(int) Types.InventoryChest, "trophyItems-description-inventoryChest"},
			{(int) Types.InventoryKey, "trophyItems-description-inventoryKey"},
			{(int) Types.DiscardSkill, "trophyItems-description-discardSkill"},
			{(int) Types.TemporalWorker, "trophyItems-description-temporalWorker"},
			{(int) Types.CancelUnitItem, "trophyItems-description-cancelUnit"},
			{(int) Types.AutoMoveTroopsBunkerItem, "trophyItems-description-autoMoveTroopsBunker"},
			{(int) Types.AdditionalRaidLocationsItem, "trophyItems-description-extraRaidLocationItem"},
			{(int) Types.TemporalResearcher, "trophyItems-description-temporalResearcher"},
			{(int) Types.AllianceCityTeleportItem, "controls-trophyItem-allianceCityTeleportItem"},
			{(int) Types.TemporalBreaker, "trophyItems-description-temporalBreaker"},
			{(int) Types.TowerBoostItem, "trophyItems-description-towerBoostItem"},
		};

		/// <summary>
		/// The short and long all-resource boosts deliberately resolve to the same text.
		/// </summary>
		private static readonly Dictionary<int, string> ResourcesBoostLocalizationKeys = new Dictionary<int, string>
		{
			{(int) ResouceBoostId.UraniumBoost, "trophyItems-description-resourceBoost-uranium"},
			{(int) ResouceBoostId.TitaniteBoost, "trophyItems-description-resourceBoost-titanite"},
			{(int) ResouceBoostId.MoneyBoost, "trophyItems-description-resourceBoost-money"},
			{(int) ResouceBoostId.AllResBoostShort, "trophyItems-description-resourceBoost-allRes"},
			{(int) ResouceBoostId.AllResBoostLong, "trophyItems-description-resourceBoost-allRes"}
		};

		private static readonly Dictionary<int, string> UpgradePackLocalizationKeys = new Dictionary<int, string>
		{
			{(int) BlackMarketPackIconType.UpgradeBuilding, "trophyItems-upgradePack-buildings"},
			{(int) BlackMarketPackIconType.UpgradeTechnology1, "trophyItems-upgradePack-negotiation1"},
			{(int) BlackMarketPackIconType.UpgradeTechnology2, "trophyItems-upgradePack-negotiation2"}
		};

		private static readonly Dictionary<int, string> UpdateSectorLocalizationKeys = new Dictionary<int, string>
		{
			{(int) UpdateSectorType.Rename, "trophyItems-description-renameSectorItem"},
			{(int) UpdateSectorType.SetAvatar, "trophyItems-description-changeAvatarItem"},
			{(int) UpdateSectorType.SelectCharacter, "trophyItems-description-selectCharacterItem"}
		};

		/// <summary>
		/// 0 stands for the random teleport, 1 for the directed one.
		/// </summary>
		private static readonly Dictionary<int, string> SectorTeleportLocalizationKeys = new Dictionary<int, string>
		{
			{0, "trophyItems-description-randomSectorTeleport"},
			{1, "trophyItems-description-directedSectorTeleport"}
		};

		/// <summary>
		/// Serves two callers: the UnlockDaily popup looks up the IndexProperty value here, and the
		/// ResetDaily trophy looks up its IconIndex.
		/// </summary>
		private static readonly Dictionary<int, string> ResetDailyLocalizationKeys = new Dictionary<int, string>
		{
			{(int) DailyQuestKind.Daily, "trophyItems-description-resetDailyIndividual"},
			{(int) DailyQuestKind.Alliance, "trophyItems-description-resetDailyAlliance"},
			{(int) DailyQuestKind.Vip, "trophyItems-description-resetDailyVip"}
		};

		public enum Alignes
		{
			Top,
			Bottom,
			Left,
			Right,
		}

		/// <summary>
		/// Selects the branch taken by ConfigureParameters, OpenPopup and ClosePopup.
		/// </summary>
		public enum DescriptionPopupType
		{
			TrophyItemDescription,
			ChestReward,
			RankPermissionsItem,
			SimpleTooltip,
			Bluelight,
			UnlockDaily,
			GiftToolTip,
			IncorrectUsageGiftKey,
			OpenedFeature,
		}

		/// <summary>
		/// Recomputed by ConfigureParameters on each click for the description-style popups and
		/// readable by subclasses.
		/// </summary>
		protected string Description { get; set; }

		/// <summary>
		/// Path to an int property; ChestReward and Bluelight pass its value as the popup index,
		/// and UnlockDaily uses it to choose the reset-daily key.
		/// </summary>
		public BindingPath IndexProperty;

		private BindingPath _path = new BindingPath("#0");

		public Alignes Aligne;

		public DescriptionPopupType Popup;

		/// <summary>
		/// For SimpleTooltip this is the key to localize; the UnlockDaily branch overwrites it
		/// through TryGetValue, which leaves it null on a miss.
		/// </summary>
		public string LocalizeKey;

		public float PopupLifeTime = 5f;

		protected IContext Context;
		/// <summary>
		/// ConfigureParameters does not reset this first, so any branch that skips the assignment,
		/// or a null Context, keeps the value from the previous click.
		/// </summary>
		protected bool _canClick;
		private Property<int> _indexProperty;

		/// <summary>
		/// Set during configuration and read again by OpenPopup and ClosePopup, so the flags popup
		/// is both opened and closed for a flags reward.
		/// </summary>
		protected bool IsFlagsItemReward;

		/// <summary>
		/// Hook for the OpenedFeature kind; the base does nothing, so _canClick stays unchanged
		/// unless a subclass sets it here.
		/// </summary>
		protected virtual void ConfigureOpenedFeatures()
		{

		}

		protected abstract void OpenDescriptionPopup();
		protected abstract void CloseDescriptionPopup();

		protected abstract void OpenChestRewardPopup(int index);
		protected abstract void CloseChestRewardPopup();

		protected abstract void OpenBluelightChestRewardPopup(int index);
		protected abstract void CloseBluelightChestRewardPopup();

		protected abstract void OpenGiftRewardToolTipPopup(UserRef<QuestState> state);
		protected abstract void CloseGiftRewardToolTipPopup();

		protected abstract void OpenFlagsDescription(Dictionary<int, int> flagsByCategory);
		protected abstract void CloseFlagsDescription();

		/// <summary>
		/// Does nothing when Context is not a TrophyItemRegularContext; the call inside resolves to
		/// the abstract overload that takes the dictionary.
		/// </summary>
		private void OpenFlagsDescription()
		{
			var context = Context as TrophyItemRegularContext;
			if (context != null)
			{
				OpenFlagsDescription(context.FlagsByCategory);
			}
		}

		/// <summary>
		/// Logs and returns instead of throwing, because GiftToolTip enables clicking without
		/// checking the context type.
		/// </summary>
		private void OpenGiftRewardToolTipPopup(IContext context)
		{
			var itemContext = context as GiftItemContext;
			if (itemContext == null)
			{
				Log.Error("Context must be derived from GiftItemContext.");
				return;
			}

			OpenGiftRewardToolTipPopup(itemContext.StateRef);
		}

		/// <summary>
		/// Both paths must be registered so that GetContext and FindProperty can resolve them
		/// later.
		/// </summary>
		protected override void RegisterPaths()
		{
			RegisterPath(ref _path);
			RegisterPath(ref IndexProperty);
		}

		/// <summary>
		/// On any failure Context is left as it was, which is null after Unbind, so
		/// ConfigureParameters then returns early.
		/// </summary>
		protected override void Bind()
		{
			var context = GetContext(_path);

			if (context == null)
			{
				return;
			}

			if (_path.HasMasters)
			{
				context = ContextHelper.FindInnerContext(context, _path, this);
			}

			if (context == null)
			{
				Log.Error("Inner context is null", null, this);
				return;
			}
			Context = context;
		}

		protected override void Unbind()
		{
			base.Unbind();
			Context = null;
		}

		protected override void OnDestroyed()
		{
			base.OnDestroyed();

			ClosePopup();
		}

		/// <summary>
		/// Parameters are recomputed on every click so the description follows the current context
		/// values; index falls back to 0 when no index property was found.
		/// </summary>
		protected void OnClick()
		{
			ConfigureParameters();

			if (!_canClick)
			{
				return;
			}

			var index = _indexProperty != null ? _indexProperty.Value : 0;
			OpenPopup(index);
		}

		private void ConfigureParameters()
		{
			if (Context == null)
			{
				return;
			}

			switch (Popup)
			{
				case DescriptionPopupType.TrophyItemDescription:

					var trophyItemContext = Context as TrophyItemRegularContext;
					if (trophyItemContext == null)
					{
						_canClick = false;
						return;
					}

					// A flags reward shows its per-category flags instead of a text, so it is
					// clickable only when at least one category exists.
					IsFlagsItemReward = trophyItemContext.TrophyType == (int)Types.AllianceFlagItem;
					if (IsFlagsItemReward)
					{
						_canClick = trophyItemContext.FlagsByCategory.Count != 0;
					}
					else
					{
						Description = GetTrophyItemDescription(trophyItemContext);
						_canClick = !String.IsNullOrEmpty(Description);
					}
					break;

				case DescriptionPopupType.ChestReward:
				case DescriptionPopupType.Bluelight:
					_canClick = true;
					// Looked up again on each click; a null result makes OnClick pass 0.
					_indexProperty = this.FindProperty<int>(IndexProperty);
					break;

				case DescriptionPopupType.RankPermissionsItem:
					// The as-cast yields null for a different context type, and
					// GetRankPermissionsItemtDescription then throws.
					Description = GetRankPermissionsItemtDescription(Context as RankPermissionsItemContext);
					_canClick = !String.IsNullOrEmpty(Description);
					break;

				case DescriptionPopupType.SimpleTooltip:
					_canClick = !String.IsNullOrEmpty(LocalizeKey);
					// Localize is called only when a key is set, so an empty key gives an empty,
					// unclickable tooltip.
					Description = _canClick ? Localizer.Instance.Localize(LocalizeKey) : String.Empty;
					break;

				case DescriptionPopupType.UnlockDaily:
					_indexProperty = this.FindProperty<int>(IndexProperty);
					if (_indexProperty == null)
					{
						return;
					}
					// If the property value equals (int)DailyQuestKind.Vip, the resetDailyVip key
					// is localized and clicking is enabled; an unknown value leaves _canClick
					// unchanged.
					if (ResetDailyLocalizationKeys.TryGetValue(_indexProperty.Value, out LocalizeKey))
					{
						Description = Localizer.Instance.Localize(LocalizeKey);
						_canClick = true;
					}
					break;

				case DescriptionPopupType.GiftToolTip:
					// The context type is checked only when the popup opens, in
					// OpenGiftRewardToolTipPopup.
					_canClick = true;
					break;
				case DescriptionPopupType.OpenedFeature:
					ConfigureOpenedFeatures();
					break;
			}
		}

		/// <summary>
		/// Relies on the state that ConfigureParameters just set, so it must run after it;
		/// IncorrectUsageGiftKey opens nothing.
		/// </summary>
		private void OpenPopup(int index)
		{
			switch (Popup)
			{
				case DescriptionPopupType.ChestReward:
					OpenChestRewardPopup(index);
					break;

				case DescriptionPopupType.Bluelight:
					OpenBluelightChestRewardPopup(index);
					break;

				case DescriptionPopupType.TrophyItemDescription:
					if (IsFlagsItemReward)
					{
						OpenFlagsDescription();
					}
					else
					{
						OpenDescriptionPopup();
					}
					break;
				case DescriptionPopupType.RankPermissionsItem:
				case DescriptionPopupType.SimpleTooltip:
				case DescriptionPopupType.UnlockDaily:
					OpenDescriptionPopup();
					break;

				case DescriptionPopupType.GiftToolTip:
					// Passes the whole context; the overload taking IContext does the type check.
					OpenGiftRewardToolTipPopup(Context);
					break;
				case DescriptionPopupType.OpenedFeature:
					OpenDescriptionPopup();
					break;
			}
		}

		/// <summary>
		/// Uses IsFlagsItemReward from the last configuration; OpenedFeature and unmatched kinds
		/// close nothing here.
		/// </summary>
		private void ClosePopup()
		{
			switch (Popup)
			{
				case DescriptionPopupType.ChestReward:
					CloseChestRewardPopup();
					break;

				case DescriptionPopupType.Bluelight:
					CloseBluelightChestRewardPopup();
					break;

				case DescriptionPopupType.TrophyItemDescription:
					if (IsFlagsItemReward)
					{
						CloseFlagsDescription();
					}
					else
					{
						CloseDescriptionPopup();
					}
					break;
				case DescriptionPopupType.RankPermissionsItem:
				case DescriptionPopupType.SimpleTooltip:
				case DescriptionPopupType.UnlockDaily:
					CloseDescriptionPopup();
					break;

				case DescriptionPopupType.GiftToolTip:
					CloseGiftRewardToolTipPopup();
					break;
			}
		}

		/// <summary>
		/// Builds the key from the lower-cased string form of RankId, so a RankId that prints as
		/// "Abc" gives the key "ranks-abc".
		/// </summary>
		private static string GetRankPermissionsItemtDescription(RankPermissionsItemContext context)
		{
			if (context == null)
			{
				throw new Exception("Cant find RankPermissionsItemContext");
			}

			return Localizer.Instance.Localize(string.Format("ranks-{0}", context.RankId.ToString().ToLower()));
		}

		/// <summary>
		/// IncreasePowerItem, TournamentPoints and ConsumptionReduce return directly, while the
		/// other types choose a table and a subtype and share the lookup at the end. typeInt starts
		/// at -1 so that types not handled here fall through to an empty string.
		/// </summary>
		private static string GetTrophyItemDescription(TrophyItemRegularContext context)
		{
			if (context == null)
			{
				throw new Exception("Cant find TrophyItemContext");
			}

			Dictionary<int, string> keys = null;
			int typeInt = -1;
			string key;

			var type = (Types)context.TrophyType.Value;
			switch (type)
			{
				case Types.IncreasePowerItem:
					// Icon indexes 0–2 mean attack and 3–5 mean defence; for example, index 4
					// picks the deffence key, and any other index gives an empty description.
					switch (context.IconIndex.Value)
					{
						case 0:
						case 1:
						case 2:
							key = "trophyItems-description-increasePowerItem-attack";
							break;
						case 3:
						case 4:
						case 5:
							key = "trophyItems-description-increasePowerItem-deffence";
							break;
						default:
							return string.Empty;
					}
					return Localizer.Instance.Localize(key);

				case Types.TournamentPoints:
					// The using block disposes the read guard on return; if no tournament is
					// found, control breaks with keys still null and the result is empty.
					using (var modelReadGuard = AppModel.ReadUserOrUseCurrent())
					{
						var tournamentState = modelReadGuard.GlobalEvents.GetFirstTournament((TournamentStatsType)context.TournamentTypeId.Value, false);
						if (tournamentState != null)
						{
							return GlobalEventsHelper.GetBonusDescription(modelReadGuard, tournamentState);
						}
					}
					break;

				case Types.SectorTeleport:
					// Without a teleport subtype, keys stays null and the result is empty.
					if (context.SectorTeleportTypeId != null)
					{
						keys = SectorTeleportLocalizationKeys;
						typeInt = context.SectorTeleportTypeId.Value;
					}
					break;

				case Types.Rating:
					keys = RaitingLocalizationKeys;
					typeInt = context.RatingType.Value;
					break;

				case Types.Resources:
					keys = ResourceLocalizationKeys;
					typeInt = context.ResourceType.Value;
					break;

				case Types.UpgradePack:
					keys = UpgradePackLocalizationKeys;
					typeInt = (int)context.UpgradePackTypeId;
					break;

				case Types.SectorUpgradeItem:
					keys = UpdateSectorLocalizationKeys;
					typeInt = (int)context.Params.UpdateSectorType;
					break;

				case Types.ResetDaily:
					keys = ResetDailyLocalizationKeys;
					// The icon index doubles as the DailyQuestKind value for this trophy.
					typeInt = context.IconIndex.Value;
					break;

				case Types.ResourceBoost:
					keys = ResourcesBoostLocalizationKeys;
					typeInt = context.ResourceBoostType.Value;
					break;

				case Types.ConsumptionReduce:
					// The localized text is formatted with the duration and the reduction value as
					// arguments.
					return Localizer.Instance.Localize("trophyItems-description-consumptionReduce_2", context.Duration.Value, context.Value.Value);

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
					// Every type in this case list has an entry in RegularLocalizationKeys; a type
					// added here without a table entry gets an empty description.
					if (context.TrophyType != null)
					{
						keys = RegularLocalizationKeys;
						typeInt = context.TrophyType.Value;
					}
					break;

				case Types.Shields:
					if (context.TrophyType != null)
					{
						keys = ShieldLocalizationKeys;
						// The shield subtype is the effect type derived from the black-market item
						// id, and only the two protection effects have keys.
						typeInt = (int)ShieldHelper.GetEffectType(context.BlackMarketItemId);
					}
					break;
			}

			// For example, Resources with ResourceType equal to (int)ResourceTypeId.Uranium finds
			// the uranium key; an absent subtype or a null table gives an empty string.
			if (keys == null || !keys.TryGetValue(typeInt, out key))
			{
				return string.Empty;
			}

			return Localizer.Instance.Localize(key);
		}
	}
}
