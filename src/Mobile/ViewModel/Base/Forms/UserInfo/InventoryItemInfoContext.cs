/*
 * Drives the detail panel for one inventory item. Set stores the item id and callbacks and marks
 * the context dirty. Refresh then reads the user's inventory to choose which action buttons to
 * show, whether to compare against the equipped item of the same group, and which active slot a
 * "use" would fill. RefreshOnNormalized ticks while the item sits in temporary storage or is in
 * progress; it updates the expiry timer or boost price and fires the finish callback when time
 * runs out. The action handlers act on the fields cached by the last Refresh, not on fresh state.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Inventory.Commands;
using Assets.Core.Model.Gameplay.Inventory.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
	/// <summary>
	/// Panel state for one item plus an optional comparison item, shown in
	/// CurrentInventoryItemInfo.
	/// </summary>
	public class InventoryItemInfoContext : RefreshableContext
	{
		public readonly InventoryItemGeneralInfoContext InventoryItemInfo = new InventoryItemGeneralInfoContext();
		public readonly InventoryItemGeneralInfoContext CurrentInventoryItemInfo = new InventoryItemGeneralInfoContext();
		public readonly BoolProperty ShowUseButton = new BoolProperty();
		public readonly BoolProperty ShowTakeOffButton = new BoolProperty();
		public readonly BoolProperty ShowUpgradeButton = new BoolProperty();
		public readonly BoolProperty ShowDestroyButton = new BoolProperty();
		public readonly BoolProperty ShowBoostButton = new BoolProperty();
		public readonly BoolProperty ShowMoveButton = new BoolProperty();
		public readonly BoolProperty ShowProgress = new BoolProperty();
		public readonly BoolProperty CanItemBeEquiped = new BoolProperty();
		public readonly BoolProperty ForceBoost = new BoolProperty();
		public readonly BoolProperty ShowSameGroupPutOnItem = new BoolProperty();
		public readonly IntProperty FreeBoostindicator = new IntProperty();
		public readonly FloatProperty Progress = new FloatProperty();
		public readonly FloatProperty Time = new FloatProperty();
		public readonly StringProperty LowLevelText = new StringProperty();
		public readonly StringProperty TemporaryTimer = new StringProperty();
		public readonly StringProperty ProgressText = new StringProperty();
		public readonly StringProperty InventoryItem = new StringProperty();
		public readonly StringProperty BoostText = new StringProperty();
		public readonly StringProperty BoostCost = new StringProperty();

		/// <summary>
		/// Id of the displayed item, set by Set and passed to every command.
		/// </summary>
		protected long _artifactId;
		/// <summary>
		/// Active slot a use or replace would target; null makes ValidateItemUsage show the "put
		/// item" alert.
		/// </summary>
		private int? _targetActiveSlotId;
		/// <summary>
		/// Assigned only on the comparison branch of Refresh; OnReplace requires it to be non-null.
		/// </summary>
		private long? _sameGroupItemId;
		private bool _userHasEnoughLevel;
		/// <summary>
		/// True while any item has a non-destruction construction running.
		/// </summary>
		private bool _upgrageDenied;
		/// <summary>
		/// True while a destruction is running and no destroyer worker is free.
		/// </summary>
		protected bool _powderingDenied;
		/// <summary>
		/// Keeps Refresh from running before Set has supplied an item id.
		/// </summary>
		private bool _inited;
		/// <summary>
		/// Price cached by SetBoostData and handed to purchase validation in OnBoost.
		/// </summary>
		private Resources _boostCost;
		/// <summary>
		/// Rebuilt on every successful Refresh and resolved through a user guard wherever it is
		/// used.
		/// </summary>
		protected UserRef<SceneObject> _item;

		private Action _boosted;
		private Action _onActionFinished;
		/// <summary>
		/// Raised with the id of the equipped same-group item whenever Refresh shows a comparison.
		/// </summary>
		public event Action<long> OnComparisonInitiated;

		#region Private Methods

		protected override void Subscribe(UserReadGuard user)
		{
			// Any inventory change triggers a new Refresh.
			Subscriber.Enable(user.Inventory.OnInventoryChanged);
		}

		#endregion

		#region Public Methods

		public void Set(long itemId, Action onBoosted, Action onActionFinished)
		{
			_artifactId = itemId;
			_inited = true;
			_boosted = onBoosted;
			_onActionFinished = onActionFinished;
			// The actual work is deferred to Refresh; calling Set again switches the panel to
			// another item.
			MarkAsDirty();
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Each early return below leaves the properties from the previous refresh unchanged.
			if(!_inited)
				return;
			var item = user.Inventory.GetInventoryItem(_artifactId);

			if(item == null)
				return;
			_item = UserRef.Make(user, item);
			var slot = user.Inventory.GetSlotByInventoryItemId(item.Id);
			var staticSlot = StaticData.Current.InventoryData.InventorySlots.FirstOrDefault(s => s.Id == slot.Id);

			if(staticSlot == null)
				return;

			// This value and hasNoLevel are complements: with MinUserLevel 10 and Level 9, the
			// level check fails and LowLevelText shows the target level.
			_userHasEnoughLevel = item.InventoryItemInfo.MinUserLevel <= user.Experience.Level;
			_upgrageDenied = user.Inventory.Items.Any(i => i.InProgress && !i.ConstructionInfo.IsDestruction);
			// Example: one destruction running, 2 available and 2 busy workers gives 2 > 2 =
			// false, so powdering is denied.
			_powderingDenied = user.Inventory.Items.Any(i => i.InProgress && i.ConstructionInfo.IsDestruction) &&
			                   !(user.InventoryDestroyers.AvailableWorkersCount > user.InventoryDestroyers.BusyWorkersCount);

			var hasNoLevel = user.Experience.Level < item.InventoryItemInfo.MinUserLevel;
			LowLevelText.Set(!hasNoLevel
				? string.Empty
				: Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_targetLevel",
					item.InventoryItemInfo.MinUserLevel));

			var itemInActiveSlot = staticSlot.Kind == InventorySlotKind.Active;
			var itemInTempSlot = staticSlot.Kind == InventorySlotKind.TempStorage;

			ShowMoveButton.Set(itemInTempSlot);
			// For items in temporary storage, the normalized tick drives the storage expiry timer.
			if (itemInTempSlot)
			{
				Subscriber.EnableOnNormalized(user);
			}
			else
			{
				// Order matters: the tick is disabled here first, and an in-progress item
				// re-enables it below.
				Subscriber.DisableOnNormalized();
			}

			// With MaxLevel 5, the button shows up to Level 3 and hides at Level 4.
			ShowUpgradeButton.Set(!item.InProgress && item.Level < item.MaxLevel - 1 && !itemInTempSlot);
			ShowDestroyButton.Set(!item.InProgress && (staticSlot.Kind == InventorySlotKind.Storage));
			ShowTakeOffButton.Set(itemInActiveSlot);
			ShowUseButton.Set(!itemInActiveSlot && !item.InProgress && _userHasEnoughLevel);
			ShowBoostButton.Set(item.InProgress);
			ShowProgress.Set(item.InProgress);
			CanItemBeEquiped.Set(!item.InProgress && !hasNoLevel);

			if(item.InProgress)
			{
				SetProgress(item);
				Subscriber.EnableOnNormalized(user);

				SetBoostData(user, item);
			}

			// By default, the target is the active slot that already holds this item, if there is
			// one.
			var slotByItemId = user.Inventory.GetActiveSlot(_artifactId);

			if(slotByItemId != null)
				_targetActiveSlotId = slotByItemId.Id;
			else
				_targetActiveSlotId = null;

			InventoryItem.Set(item.TypeId);
			InventoryItemInfo.Set(user, _artifactId);

			// In-progress or under-level items never get a comparison; the general info has
			// already been set above.
			if(item.InProgress || !_userHasEnoughLevel)
			{
				ShowSameGroupPutOnItem.Set(false);
				return;
			}

			var showSameGroupItem = false;

			// The comparison applies only to an item that is neither equipped nor in temporary
			// storage. The target is re-pointed to the slot of the equipped same-group item, so
			// OnUse and OnReplace act on that slot.
			if(_targetActiveSlotId == null && !itemInTempSlot)
			{
				_sameGroupItemId = user.Inventory.GetSameGroupActiveItemId(item);
				showSameGroupItem = _sameGroupItemId != null && _sameGroupItemId.Value != item.Id && !itemInActiveSlot;
				if(showSameGroupItem)
				{
					if (OnComparisonInitiated != null) OnComparisonInitiated.Invoke(_sameGroupItemId.Value);
					CurrentInventoryItemInfo.Set(user, _sameGroupItemId.Value);

					var inventoryItemSlot = user.Inventory.GetSlotByInventoryItemId(_sameGroupItemId.Value);
					_targetActiveSlotId = inventoryItemSlot != null ? (int?) inventoryItemSlot.Id : null;
				}
			}

			ShowSameGroupPutOnItem.Set(showSameGroupItem);
		}

		/// <summary>
		/// Progress arrives as a percentage, so 45 becomes 0.45; null values leave the previous
		/// Progress or Time in place.
		/// </summary>
		private void SetProgress(SceneObject item)
		{
			var progress = item.ConstructionInfo.Progress;
			if(progress != null)
				Progress.Set(progress.Value/100f);
			var time = item.ConstructionInfo.LeftTime;
			if(time != null)
				Time.Set((float) time.Value.TotalSeconds);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
            // A null reference means Refresh never found the item, so there is nothing to tick
            // for.
            if (_item.IsNull)
            {
                Subscriber.DisableOnNormalized();
                return;
            }
			var item = _item.Get(user);
			// ShowMoveButton doubles as the temporary-storage flag set by Refresh.
			if(ShowMoveButton)
			{
				var rentaleTime = AppModel.Settings.Features.Inventory.StorageTime;
				// Example: issued at 10:00 with a 2h storage time and now 11:30, this leaves 30
				// minutes; at 12:00 or later, the tick stops and the finish callback fires.
				var time = item.InventoryItemInfo.IssueTime.Add(rentaleTime) - user.Normalization.Time;
				if(time.TotalSeconds > 0)
				{
					TemporaryTimer.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.ThreeValues));
				}
				else
				{
					Subscriber.DisableOnNormalized();
					OnActionFinished();
				}
			}
			else if(item.InProgress && item.ConstructionInfo.LeftTime != null)
			{
				SetBoostData(user, item);

				ProgressText.Set(FormatHelper.GetDateTimeString(item.ConstructionInfo.LeftTime.Value));
			}
			else
			{
				// The construction has ended or has no remaining time, so the panel is closed
				// through the finish callback.
				Subscriber.DisableOnNormalized();
				OnActionFinished();
			}
		}

		/// <summary>
		/// A null price leaves every boost property unchanged.
		/// </summary>
		private void SetBoostData(UserReadGuard user, SceneObject item)
		{
			_boostCost = user.Shop.GetInstantObjectBoostPrice(item);
			if(_boostCost != null)
			{
				FreeBoostindicator.Set(_boostCost.GoldMoney != 0 ? 0 : 1);
				// Example: a cost of 30 gold with no time-boost items gives indicator 0,
				// ForceBoost true, BoostCost "30" (F0 drops decimals) and an empty BoostText.
				ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user) && FreeBoostindicator != 1);
				BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
				if(_boostCost.GoldMoney == 0)
					BoostText.Set(Localizer.Instance.Localize("forms-techInfo-freeBoost"));
				else
					BoostText.Set(!ForceBoost ? Localizer.Instance.Localize("forms-techInfo-boost") : string.Empty);
			}
		}

		/// <summary>
		/// Returning true blocks the action: a null reference blocks silently, and an in-progress
		/// item also shows an alert.
		/// </summary>
		private static bool CheckItemInProgress(UserReadGuard user, UserRef<SceneObject> itemRef)
		{
			if (itemRef.IsNull) return true;

			if(!itemRef.Get(user).InProgress)
				return false;

			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alert_cannotUseItemInProgress"));
			return true;
		}

		protected void OnActionFinished()
		{
			if (_onActionFinished != null) _onActionFinished.Invoke();
		}

		private static bool ValidateItemUsage(UserRef<SceneObject> item, int? targetActiveSlotId, bool userHasEnoughLevel)
		{
			// The read guard covers only the progress check and is released before the later
			// message boxes open.
			using(var user = AppModel.ReadUser())
			{
				if(CheckItemInProgress(user, item)) return false;
			}

			// The checks run in order (progress, target slot, level), and only the first failure
			// shows its message.
			if(!targetActiveSlotId.HasValue)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alertPutItem"));
				return false;
			}

			if(!userHasEnoughLevel)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryItem_needAboveLevel"));
				return false;
			}

			return true;
		}

		public void OnReplace()
		{
			// Swaps the equipped same-group item with this one, with both ids cast to int; the
			// finish callback runs only when validation passes.
			if(_sameGroupItemId != null && ValidateItemUsage(_item, _targetActiveSlotId, _userHasEnoughLevel))
			{
				var cmd = new SwapInventoryItemsCmd((int) _sameGroupItemId.Value, (int) _artifactId);
				cmd.BlockUi().Execute();
				OnActionFinished();
			}
		}

		public void OnUse()
		{
			if(!ValidateItemUsage(_item, _targetActiveSlotId, _userHasEnoughLevel) || _targetActiveSlotId == null)
				return;
			var cmd = new MoveInventoryItemToActiveSlotCmd(_artifactId, _targetActiveSlotId.Value);
			// The waiting view blocks input from command start until it finishes.
			cmd.IfStarting(cmd1 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
				.IfFinished(cmd1 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
				.Execute();
			OnActionFinished();
		}

		public void OnTakeOff()
		{
			int? freeStoreSlotId;
			bool hasLockedSlots;
			using(var user = AppModel.ReadUser())
			{
				freeStoreSlotId = user.Inventory.GetFreeStorageSlotId();
				hasLockedSlots = user.Inventory.HasLockedSlots();
			}

			// Without a free storage slot, the alert depends on whether locked slots exist; the
			// finish callback runs either way.
			if(freeStoreSlotId == null)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(!hasLockedSlots
					? "forms-formHero_inventoryControlDescription_noSlotsInStoreAlert"
					: "forms-formHero_inventoryControlDescription_alertRemoveItem"));
			}
			else
			{
				var cmd = new MoveInventoryItemFromActiveSlotCmd(_artifactId, freeStoreSlotId.Value);
				cmd.BlockUi().Execute();
			}
			OnActionFinished();
		}

		public void OnUpgrade()
		{
			if(_upgrageDenied)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_upgradeItemLimit"));
				OnActionFinished();
			}
			else
			{

				// The popup receives OnActionFinished, so finishing is left to the popup.
				AppViewModel.Popups.Open(PopupType.InventoryActionConfirmationPopup,
				                         new InventoryActionConfirmationPopupContext.State
				                         {ItemId = _artifactId, IsPowdering = false, OnActionFinished = OnActionFinished});
			}
		}

		public virtual void OnDestroy()
		{
			if(_powderingDenied)
			{
				// Opens the construction availability popup for this item instead of the
				// confirmation.
				AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup,
				                         new ConstructionAvailabilityContext.State {CurrentSceneObjectRef = _item});
				OnActionFinished();
			}
			else
			{
				AppViewModel.Popups.Open(PopupType.InventoryActionConfirmationPopup,
				                         new InventoryActionConfirmationPopupContext.State
				                         {ItemId = _artifactId, IsPowdering = true, OnActionFinished = OnActionFinished});
			}
		}

		public void OnBoost()
		{
			// The finish callback runs from IfFinished on every outcome; _boosted runs only when
			// the command reports OK.
			Action boost = () =>
				{
					var cmd = new BuyInventoryBoostCmd(_item);
					cmd.IfStarting(c1 => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
					   .IfFinished(c1 =>
						   {
								AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
								OnActionFinished();
						   })
						.IfOk(x =>
						{
							if (_boosted != null) _boosted.Invoke();
						})
					   .Execute();
				};

			// A free boost runs at once. Otherwise, a non-forced boost opens BoostForm, and a
			// forced boost asks MiniBankHelper to validate the price and run boost on OK; both of
			// these paths call the finish callback right after opening.
			if(FreeBoostindicator == 1)
			{
				boost();
			}
			else
			{
				if(!ForceBoost)
					AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_item));
				else
					MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params {Price = _boostCost, OnOkCallback = boost});
				OnActionFinished();
			}
		}

		/// <summary>
		/// Moves an item out of temporary storage into the first free storage slot, without
		/// blocking the UI; the finish callback always runs.
		/// </summary>
		public void OnMoveToStore()
		{
			int? freeStoreSlotId;
			using(var user = AppModel.ReadUser())
			{
				freeStoreSlotId = user.Inventory.GetFreeStorageSlotId();
			}

			if(freeStoreSlotId == null)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_alertRemoveItem"));
			}
			else
			{
				var cmd = new MoveInventoryItemToStorageSlotCmd(_artifactId, freeStoreSlotId.Value);
				cmd.Execute();
			}
			OnActionFinished();
		}

		#endregion
	}
}
