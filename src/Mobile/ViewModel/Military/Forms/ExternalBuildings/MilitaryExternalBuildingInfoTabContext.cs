/*
 * Backs the info tab of the external building form, turning either an owned building or a
 * not-yet-owned building type into bindable properties for status, level, price, requirements,
 * bonuses, progress timer and boost. Set stores the building or type, and each refresh re-reads
 * the building by id and derives its status. Level and price data are filled before progress data,
 * because the pending-progress bar uses the current level worked out in UpdateCurrentLevelInfo.
 * Normalization ticks are enabled only while a construction timer is running, so
 * RefreshOnNormalized can update the countdown. The click handlers check slots, running
 * constructions, screws and resources through alerts and popups before running commands, and the
 * upgrade and boost commands mark the context dirty so the tab refreshes again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.ExternalSlots.Commands;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Military.Controls.ExternalBuildings;
using Assets.Mobile.ViewModel.Military.Helpers;
using Assets.Mobile.ViewModel.Military.Popups.ExternalBuildings;

namespace Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings
{
	public class MilitaryExternalBuildingInfoTabContext : RefreshableContext, ISettableContext<MilitaryExternalBuildingFormContext.Data>
	{
		private ExternalBuildingType _buildingType;
		/// <summary>
		/// Null when the form shows a building type the user does not own yet; Refresh then reports
		/// BuildingStatus.None.
		/// </summary>
		private ExternalBuilding _building;

		private ExternalBuildingTypeId _buildingTypeId;
		/// <summary>
		/// Zero for an unowned building; it doubles as the index of the next level in LevelInfos,
		/// because levels run from 1 up to LevelInfos.Count.
		/// </summary>
		private int _buildingCurrentLevel;
		private int _buildingMaxLevel;
		/// <summary>
		/// Price of the next level, kept for CheckResourcesAndExecute; it is only updated for None
		/// or Deployed buildings below max level.
		/// </summary>
		private Resources _resourcesPrice;
		/// <summary>
		/// Gold price of an instant boost, filled while boosts are enabled and reused by OnBoost
		/// for the purchase check.
		/// </summary>
		private Resources _boostPrice;


		public readonly ExternalBuildingBonusesContext BonusesContext = new ExternalBuildingBonusesContext();
		public readonly ContextList<RelatedObjItemContext> RequiredItems = new ContextList<RelatedObjItemContext>();

		public readonly StringProperty ScrewsCount = new StringProperty();
		public readonly IntProperty Status = new IntProperty();
		public readonly BoolProperty IsBroken = new BoolProperty();
		public readonly StringProperty LevelString = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly BoolProperty CanMoveToStorage = new BoolProperty();
		public readonly IntProperty ImageIndex = new IntProperty(-1);

		public readonly BoolProperty ShowPrice = new BoolProperty();
		public readonly ResourcesContext Price = new ResourcesContext();
		public readonly DoubleProperty PriceScrews = new DoubleProperty();
		public readonly BoolProperty IsScrewsEnough = new BoolProperty();
		public readonly StringProperty ActionDuration = new StringProperty();

		public readonly BoolProperty ShowChangeStateAction = new BoolProperty();
		public readonly StringProperty ActionButtonText = new StringProperty();

		public readonly BoolProperty ShowProgress = new BoolProperty();
		public readonly FloatProperty ProgressPercentValue = new FloatProperty();
		public readonly FloatProperty ProgressLeftTime = new FloatProperty();
		public readonly StringProperty ProgressText = new StringProperty();
		public readonly BoolProperty BoostsEnabled = new BoolProperty();
		public readonly StringProperty BoostText = new StringProperty();
		public readonly BoolProperty FreeBoost = new BoolProperty();
		public readonly BoolProperty ForceBoost = new BoolProperty();
		public readonly StringProperty BoostCost = new StringProperty();

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public MilitaryExternalBuildingInfoTabContext()
		{
		}

		/// <summary>
		/// Either data.Building or data.BuildingType must be non-null, or reading TypeId throws.
		/// Example: a type with 3 level infos gives max level 3, and a building at level 3 later
		/// hides the action button.
		/// </summary>
		public void Set(MilitaryExternalBuildingFormContext.Data data)
		{
			_building = data.Building;

			if (_building != null)
			{
				_buildingType = _building.Type;
				_buildingTypeId = _building.TypeId;
			}
			else
			{
				_buildingType = data.BuildingType;
				_buildingTypeId = _buildingType.TypeId;
			}

			_buildingMaxLevel = _buildingType.LevelInfos.Count;
			Description.Set(_buildingType.ExtendedDescription);
			ImageIndex.Set((int)_buildingTypeId);
			MarkAsDirty();
		}

		/// <summary>
		/// Refresh runs again whenever the user's external buildings, black-market items or
		/// resource-pack limits change.
		/// </summary>
		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.ExternalBuildings.OnChanged);
			Subscriber.Enable(user.BlackMarket.ItemsChanged);
			Subscriber.Enable(user.BlackMarket.ResourcePacksLimitChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// The tab is enabled with the form, before the form's refresh hands it its building (Set).
			if (_buildingType == null)
				return;

			var canMoveToStorage = false;
			var isNeedSubscribeOnNormalized = false;

			if (_building != null)
			{
				// The stored instance may be stale, so the current one is fetched by id; the code
				// below expects the building to still exist.
				_building = user.ExternalBuildings.GetBuildingById(_building.Id);

				// IsNeedSubscribe reports a running construction or action timer and decides
				// whether SetProgressInfo shows a live countdown.
				var statusData = ExternalBuildingsHelper.UpdateStatus(_building);

				Status.Set(statusData.Status);
				isNeedSubscribeOnNormalized = statusData.IsNeedSubscribe;

				if (statusData.Status == (int)BuildingStatus.Deployed)
				{
					// The building counts as under attack if any incoming enemy troop targets its
					// external slot, and moving it to storage is then blocked.
					var IsBuildingUnderAttack = user.Units
						.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Incoming, UnitFilterOwnerId.Enemy, TroopsOrderId.All)
						.Any(u => u.TargetExternalSlotId.HasValue && u.TargetExternalSlotId == _building.SlotId);
					canMoveToStorage = !IsBuildingUnderAttack;
				}

				// Boosts are switched off for broken robots even when the instant feature is
				// enabled.
				BoostsEnabled.Set(AppModel.Settings.Features.ExternalSlots.ExternalBuildingInstantEnabled
					&& !(_building.IsBroken && _building.TypeId.IsRobot()));
			}
			else
			{
				Status.Set((int)BuildingStatus.None);
			}

			IsBroken.Set(
				Status.Value == (int)BuildingStatus.Broken
				|| Status.Value == (int)BuildingStatus.LockedBroken);

			// Must run before SetProgressInfo, which reads _buildingCurrentLevel for the pending
			// progress bar.
			UpdateCurrentLevelInfo(user);
			SetProgressInfo(user, isNeedSubscribeOnNormalized);

			CanMoveToStorage.Set(canMoveToStorage);

			var screwsLimit = user.ExternalBuildings.GetCommandCenterScrewsLimit();
			// Shows owned screws against the command centre limit, e.g. "40/100".
			ScrewsCount.SetFormat("{0}/{1}", user.ExternalBuildings.GetScrews(), screwsLimit);
		}

		/// <summary>
		/// Called on normalization ticks, which are only enabled by SetActiveProgressInfo, so
		/// _building is non-null here.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if (_building.ConstructionInfo.ConstructionFinishTime.HasValue)
			{
				var leftUpgradeTime = (_building.ConstructionInfo.ConstructionFinishTime.Value - user.Normalization.Time).TotalSeconds;
				SetUpdatebleProgressInfo(user, leftUpgradeTime);
			}
			else
			{
				ProgressText.Set(string.Empty);
			}
		}

		/// <summary>
		/// A running timer takes priority; a pending building shows a static bar; every other case
		/// hides the progress UI.
		/// </summary>
		private void SetProgressInfo(UserReadGuard user, bool isActionInProgress)
		{
			if (isActionInProgress)
			{
				SetActiveProgressInfo(user);
				return;
			}

			if (Status.Value == (int)BuildingStatus.Pending)
			{
				SetPendingProgressInfo();
				return;
			}

			ResetProgress();
		}

		private void SetActiveProgressInfo(UserReadGuard user)
		{
			// With either time missing, it logs and returns, leaving the progress properties as
			// they were.
			if (!_building.ConstructionInfo.ConstructionFinishTime.HasValue || !_building.ConstructionInfo.ConstructionStartTime.HasValue)
			{
				Log.Error("Building has no finish or start time.");
				return;
			}

			ShowProgress.Set(true);
			// Turns on per-tick RefreshOnNormalized so the remaining time counts down.
			Subscriber.EnableOnNormalized();

			float leftUpgradeTime, upgradeDuration;
			var timeSpan = _building.ConstructionInfo.ConstructionFinishTime.Value - user.Normalization.Time;
			leftUpgradeTime = (float)timeSpan.TotalSeconds;
			upgradeDuration = (float)(_building.ConstructionInfo.ConstructionFinishTime.Value - _building.ConstructionInfo.ConstructionStartTime.Value).TotalSeconds;

			// Example: a start-to-finish span of 600 s with 150 s left gives 1 - 150/600 = 0.75.
			ProgressPercentValue.Set(1 - (leftUpgradeTime / upgradeDuration));
			ProgressLeftTime.Set(leftUpgradeTime);
			SetUpdatebleProgressInfo(user, leftUpgradeTime);
		}

		private void SetPendingProgressInfo()
		{
			if (!_building.ConstructionLeftTime.HasValue)
			{
				return;
			}

			ShowProgress.Set(true);

			var leftUpgradeTime = (float)_building.ConstructionLeftTime.Value.TotalSeconds;
			// The full duration comes from the current level's ConstructionMinutes, e.g. 20
			// minutes = 1200 s; with 300 s left the bar shows 0.75.
			var upgradeDuration = (float)_buildingType.LevelInfos[_buildingCurrentLevel].ConstructionMinutes * 60;

			ProgressPercentValue.Set((1 - (leftUpgradeTime / upgradeDuration)));
			ProgressText.SetLocalizedValue("forms-externalBuilding-infoTab-pendingProgress");

			// A pending building's left time is not counted down here, so ticks are not needed.
			Subscriber.DisableOnNormalized();
		}

		/// <summary>
		/// Once the time has run out, ResetProgress sets BoostsEnabled to false, so the
		/// boost-pricing block below is skipped.
		/// </summary>
		private void SetUpdatebleProgressInfo(UserReadGuard user, double leftUpgradeTime)
		{
			if (leftUpgradeTime > 0)
			{
				ProgressText.Set(TimeSpan.FromSeconds(leftUpgradeTime).GetDateTimeString(DateFormatModes.Short));
				BoostsEnabled.Set(AppModel.Settings.Features.ExternalSlots.ExternalBuildingInstantEnabled
					&& !(_building.IsBroken && _building.TypeId.IsRobot()));
			}
			else
			{
				ResetProgress();
			}

			if (BoostsEnabled)
			{
				_boostPrice = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantExternalBuilding, _building.Id);
				if (_boostPrice == null)
				{
					// A missing boost price is treated as an error instead of showing a boost with
					// no cost.
					throw new ArgumentNullException(string.Format("GetInstantObjectPrice returned null for external building id: {0}.", _building.Id));
				}

				var freeBoostPrice = user.Shop.GetInstantExternalBuildingBoostPrice(_building);
				// The boost is free when its gold cost is zero or less.
				FreeBoost.Set(freeBoostPrice.GoldMoney <= 0);
				// A paid boost is bought straight for gold only when the building is not broken
				// and the user has no time boost items; otherwise OnBoost opens the boost form.
				ForceBoost.Set(!FreeBoost && !_building.IsBroken && !BoostsHelper.HasTimeBoostItems(user));
				if (!FreeBoost)
				{
					if (ForceBoost)
					{
						BoostCost.Set(_boostPrice.GoldMoney);
					}
					else
					{
						BoostText.SetLocalizedValue("forms-techInfo-boost");
					}
				}
				else
				{
					BoostText.SetLocalizedValue("forms-techInfo-freeBoost");
				}
			}
		}

		/// <summary>
		/// Also stops normalization ticks, so the tab no longer refreshes every tick once the timer
		/// is gone.
		/// </summary>
		private void ResetProgress()
		{
			ShowProgress.Set(false);
			BoostsEnabled.Set(false);
			ProgressText.Set(string.Empty);
			ProgressPercentValue.Set(0);
			ProgressLeftTime.Set(0);
			Subscriber.DisableOnNormalized();
		}

		private void DeployOrConstructBuilding()
		{
			// -1 tells the map's slot mode that no building exists yet and a new one will be
			// constructed.
			int buildingId = _building != null ? _building.Id : -1;

			AppViewModel<MainSceneManager>.Impl.OpenMap();
			AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.ChangeExternalSlotsMode(new BaseGlobalMapContext.ExternalBuildingParams
			{
				Enable = true,
				TypeId = (int)_buildingTypeId,
				Status = Status.Value,
				Id = buildingId
			});
			// The map is switched into external-slot placement mode first, then the form closes so
			// the map is visible.
			AppViewModel.Forms.Close();
		}

		/// <summary>
		/// Returns false after showing an alert when every slot is used or the user's level is too
		/// low to open one more slot.
		/// </summary>
		private static bool GetIsAnySlotAvailableAvailable()
		{
			using (var user = AppModel.ReadUser())
			{
				var slots = user.ExternalBuildings.GetAllSlots();

				if (slots.Count >= AppModel.Settings.Features.ExternalSlots.SlotsCountLimit)
				{
					AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
					{
						Buttons = DialogResult.Ok,
						Message = Localizer.Instance.Localize("forms-externalBuilding-allSlotsAreBusyAlert")
					});
					return false;
				}

				// The level for the next slot is indexed by the number of slots in use, e.g. 2
				// slots used reads SlotUnlockLevels[2]; this needs an entry for each count below
				// SlotsCountLimit.
				var requiredLevel = AppModel.Settings.Features.ExternalSlots.SlotUnlockLevels[slots.Count];
				if (requiredLevel > user.Experience.Level)
				{
					AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
					{
						Buttons = DialogResult.Ok,
						Message = Localizer.Instance.Localize("forms-externalBuilding-lowLevelToAllocateNewSlotAlert", requiredLevel)
					});
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true, and shows an alert, when any building has started construction and is
		/// neither broken nor deploying; only one construction may run at a time.
		/// </summary>
		private static bool GetIsConstructionInProgress()
		{
			using (var user = AppModel.ReadUser())
			{
				var buildings = user.ExternalBuildings.GetAllBuildings();
				var buildingInProgress = buildings
					.FirstOrDefault(building =>
						building.ConstructionInfo.ConstructionStartTime != null
						&& !building.IsBroken
						&& !building.IsDeploying);

				if (buildingInProgress != null)
				{
					AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
					{
						Buttons = DialogResult.Ok | DialogResult.Cancel,
						Message = Localizer.Instance.Localize("forms-externalBuilding-constructionAlreadyInProgressAlert"),
						FirstButtonText = Localizer.Instance.Localize("forms-externalBuilding-goToBuildingInProgressAlertButton"),
						SecondButtonText = Localizer.Instance.Localize("global-app_cancel"),
						OnDialogResult = result =>
						{
							// The first button, labelled as going to the building, pairs with Ok
							// and opens that building's info tab.
							if ((result & DialogResult.Ok) != 0)
							{
								AppViewModel.Forms.Open(FormType.ExternalBuildingForm, new MilitaryExternalBuildingFormContext.State
								{
									Building = buildingInProgress,
									BuildingType = buildingInProgress.Type,
									TabToOpen = MilitaryExternalBuildingFormContext.Tab.Info
								});
							}
							else
							{
								AppViewModel.Popups.Close(PopupType.AlertPopup);
							}
						}
					});

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Screws are checked first; the resource check runs only when the screws are enough.
		/// </summary>
		private void CheckResourcesAndExecute(Action cmdCallback)
		{
			if (IsScrewsEnough.Value == false)
			{
				using (var user = AppModel.ReadUser())
				{
					AppViewModel.Popups.Open(PopupType.MissingScrewsPopup, new MilitaryMissingScrewsPopupContext.State
					{
						MissingScrews = (int)(PriceScrews.Value - user.ExternalBuildings.GetScrews()),
					});
				}
			}
			else
			{
				// If the missing-resources popup opens, it receives the callback; if nothing is
				// missing, it returns false and the command runs at once.
				if (!MiniBankHelper.TryOpenMissingResourcesPopup(_resourcesPrice, null, 0, MissingResourcesMode.ResourcesPacksOffers, cmdCallback))
				{
					cmdCallback();
				}
			}
		}

		private void ExecuteBoostCmd()
		{
			var cmd = new BuyExternalBuildingBoostCmd(_building.Id, false);
			cmd
				.IfStarting(ResetProgress)
				.IfFinished(MarkAsDirty)
				.Execute();
			MarkAsDirty();
		}

		private void UpdateCurrentLevelInfo(UserReadGuard user)
		{
			_buildingCurrentLevel = _building == null
				? 0
				: _building.ConstructionInfo.Level;

			// Bonuses are shown as active only when the building is not broken.
			BonusesContext.Set(_buildingType, _buildingCurrentLevel, Status.Value != (int)BuildingStatus.Broken && Status.Value != (int)BuildingStatus.LockedBroken);

			if (_buildingCurrentLevel > 0)
			{
				LevelString.SetFormat("{0}/{1}", _buildingCurrentLevel, _buildingMaxLevel);
			}
			else
			{
				LevelString.Set(string.Empty);
			}

			switch ((BuildingStatus)Status.Value)
			{
				case BuildingStatus.None:
				case BuildingStatus.Deployed:
					{
						// At max level there is nothing to build or upgrade, so the action button
						// is hidden.
						if (_buildingCurrentLevel == _buildingMaxLevel)
						{
							ShowChangeStateAction.Set(false);
						}
						else
						{
							ShowPrice.Set(true);
							var merchLevelInfo = _buildingType.LevelInfos[_buildingCurrentLevel];

							RequiredItems.Set(user, GetRequiredItems(user));
							// Any unmet requirement hides the action button and is listed in
							// RequiredItems instead.
							ShowChangeStateAction.Set(RequiredItems.Count == 0);

							_resourcesPrice = merchLevelInfo.Price.Resources;
							Price.Set(_resourcesPrice, string.Empty, MiniBankHelper.GetMissingResources(user, _resourcesPrice));
							PriceScrews.Set(merchLevelInfo.Price.Screws);
							IsScrewsEnough.Set(user.ExternalBuildings.GetScrews() >= PriceScrews.Value);
							ActionDuration.Set(TimeSpan.FromMinutes(merchLevelInfo.ConstructionMinutes).GetDateTimeString(DateFormatModes.Short));
						}

						break;
					}
				case BuildingStatus.InStorage:
				case BuildingStatus.Broken:
					{
						ShowChangeStateAction.Set(true);
						ShowPrice.Set(false);

						// Storage and repair use the info of the level already built, e.g. level 3
						// reads LevelInfos[2]; level 0 is clamped to index 0.
						var buildingLevel = _buildingCurrentLevel <= 0 ? 0 : _buildingCurrentLevel - 1;

						var merchLevelInfo = _buildingType.LevelInfos[buildingLevel];
						ActionDuration.Set(TimeSpan.FromMinutes(merchLevelInfo.ReviveMinutes).GetDateTimeString(DateFormatModes.Short));

						break;
					}
				default:
					{
						// Pending, LockedBroken and any other status offer no action.
						ShowChangeStateAction.Set(false);
						break;
					}
			}

			if (ShowChangeStateAction)
			{
				SetActionButtonText();
			}
		}

		private void SetActionButtonText()
		{
			// Only the four statuses handled here can set ShowChangeStateAction, so the empty key
			// is never shown.
			var localizationKey = string.Empty;
			switch ((BuildingStatus)Status.Value)
			{
				case BuildingStatus.None:
					localizationKey = "forms-externalBuilding-infoTab-button-build";
					break;
				case BuildingStatus.InStorage:
					localizationKey = "forms-externalBuilding-infoTab-button-deploy";
					break;
				case BuildingStatus.Broken:
					localizationKey = "forms-externalBuilding-infoTab-button-repair";
					break;
				case BuildingStatus.Deployed:
					localizationKey = "forms-externalBuilding-infoTab-button-upgrade";
					break;
			}

			ActionButtonText.SetLocalizedValue(localizationKey);
		}

		/// <summary>
		/// Lazily yields one entry per missing object, then one for the user level if it is too
		/// low; RequiredItems.Set enumerates it.
		/// </summary>
		private IEnumerable<RelatedObjItemContext.State> GetRequiredItems(UserReadGuard user)
		{
			var buyableBuilding = user.ExternalBuildings[(int)_buildingTypeId];
			var requiredObjects = buyableBuilding.Buyable.MissingObjects;

			if (requiredObjects != null)
			{
				foreach (var requiredObject in requiredObjects)
				{
					var item = new RelatedObjItemContext.State
					{
						RequiredObject = requiredObject
					};

					yield return item;
				}
			}

			if (_buildingType.UserLevelRequired > user.Experience.Level)
			{
				var item = new RelatedObjItemContext.State
				{
					RequiredLevel = ((long)_buildingType.UserLevelRequired)
				};

				yield return item;
			}
		}

		protected void OnMoveToStorageClick()
		{
			// Screws mines and boost producers get a warning that their products will be lost.
			var isLoosingParamsAlert = _buildingTypeId == ExternalBuildingTypeId.ScrewsMine
				|| _buildingTypeId == ExternalBuildingTypeId.BoostProducer;

			var messageKey = !isLoosingParamsAlert
				? "forms-externalBuilding-moveToStorageAlert"
				: "forms-externalBuilding-moveToStorageLoosingProductsAlert";

			AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
			{
				Buttons = DialogResult.Ok | DialogResult.Cancel,
				Message = Localizer.Instance.Localize(messageKey),
				FirstButtonText = Localizer.Instance.Localize("global-app_cancel"),
				SecondButtonText = Localizer.Instance.Localize("global-app_ok"),
				OnDialogResult = result =>
				{
					// As in the construction-in-progress alert, the first button pairs with Ok, so
					// the second, OK-labelled button gives DialogResult.Cancel and moves the
					// building to storage.
					if (result == DialogResult.Cancel)
					{
						AppViewModel.Forms.Close();
						new HideExternalBuildingCmd(_building.Id).Execute();
					}
				}
			});
		}

		protected void OnActionClick()
		{
			// New construction needs a free slot, no running construction and enough resources;
			// deploying from storage needs only a slot; an upgrade needs no running construction
			// plus resources; a repair runs straight away.
			switch (Status.Value)
			{
				case (int)BuildingStatus.None:
					if (GetIsAnySlotAvailableAvailable()
						&& !GetIsConstructionInProgress())
					{
						CheckResourcesAndExecute(DeployOrConstructBuilding);
					}
					break;
				case (int)BuildingStatus.InStorage:
					if (GetIsAnySlotAvailableAvailable())
					{
						DeployOrConstructBuilding();
					}
					break;
				case (int)BuildingStatus.Deployed:
					if (!GetIsConstructionInProgress())
					{
						var cmd = new UpgradeExternalBuildingCmd(_building.Id);
						CheckResourcesAndExecute(cmd.IfFinished(MarkAsDirty).Execute);
					}
					break;
				case (int)BuildingStatus.Broken:
					new ReviveExternalBuildingCmd(_building.Id).Execute();
					break;
			}
		}

		protected void OnBoost()
		{
			// A free boost runs directly; a forced boost goes through the gold purchase check;
			// otherwise the boost form opens so the user can choose time boost items.
			if (FreeBoost)
			{
				ExecuteBoostCmd();
				return;
			}

			if (ForceBoost)
			{
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
				{
					Price = _boostPrice,
					OnOkCallback = ExecuteBoostCmd
				});
				return;
			}

			AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_building.Id));
		}
	}
}
