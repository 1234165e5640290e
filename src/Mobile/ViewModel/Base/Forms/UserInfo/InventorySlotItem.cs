/*
 * Builds one inventory slot cell for the inventory grids: its lock state, what it holds, whether
 * it can be selected and a countdown timer. A parent list calls Set with a State that carries the
 * slot's static info, the game data to read and the click and expiry callbacks. Set resolves the
 * item in the slot and marks the context dirty; Refresh then switches on per-tick updates when a
 * countdown is needed. RefreshOnNormalized keeps the timer current until the temporary storage
 * time or construction time runs out, then turns those updates off. Only the current user's slots
 * are clickable or refresh at all.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
	using Assets.Core.Model;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.Model.Gameplay.Common.SceneObjects;
	using Assets.Core.Model.Gameplay.Inventory;
	using Assets.Core.Model.Gameplay.Inventory.Data;
	using Assets.Core.Model.Gameplay.Shop;
	using Assets.Core.Model.Gameplay.Static;
	using Assets.Core.Model.Gameplay.Users.Data;
	using Assets.Core.ViewModel;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Core.ViewModel.Common.Misc;
	using System;
	using System.Linq;
	
	public class InventorySlotItem : RefreshableContext, ISettableContext2<InventorySlotItem.State>
	{
		public readonly BoolProperty Locked = new BoolProperty();
		
		public readonly BoolProperty Selected = new BoolProperty();
		
		public readonly BoolProperty IsNew = new BoolProperty();
		
		public readonly BoolProperty ContainsItem = new BoolProperty();
		
		public readonly BoolProperty ContainsChest = new BoolProperty();
		
		public readonly BoolProperty InProgress = new BoolProperty();
		
		public readonly BoolProperty IsDestruction = new BoolProperty();
		
		public readonly BoolProperty IsTemporary = new BoolProperty();
		
		public readonly BoolProperty UseHasLowLevel = new BoolProperty();
		
		public readonly BoolProperty CanBeSelected = new BoolProperty();
		
		public readonly BoolProperty IsClickable = new BoolProperty();
		
		public readonly BoolProperty SelectedForComparison = new BoolProperty();
		
		public readonly BoolProperty WizardTarget = new BoolProperty();
		
		public readonly IntProperty SlotType = new IntProperty();
		
		public readonly IntProperty FreeBoost = new IntProperty();
		
		public readonly IntProperty Rareness = new IntProperty();
		
		public readonly IntProperty ChestRace = new IntProperty();
		
		public readonly IntProperty InventoryItem = new IntProperty();
		
		public readonly IntProperty CurrentLevel = new IntProperty();
		
		public readonly StringProperty Timer = new StringProperty();
		
		/// <summary>
		/// Set from State.OnClick; OnSelect passes this cell to it before changing its own
		/// selection.
		/// </summary>
		private Action<InventorySlotItem> _onSelected;
		
		private Action _onExpired;
		
		/// <summary>
		/// Holds the slot's item as a reference resolved against the user on each timer update
		/// rather than as a fixed object.
		/// </summary>
		private UserRef<SceneObject> _item;
		
		private bool _isCurrentUser;
		
		/// <summary>
		/// -1 while the slot has no selectable item; it is reset at the start of each Set.
		/// </summary>
		public long InventoryItemId { get; private set; }

		public int SlotId { get; private set; }

		public void Deselect()
		{
			SelectedForComparison.Set(false);
			Selected.Set(false);
		}

		/// <summary>
		/// Active slots show the group their item must belong to, while storage and temporary slots
		/// show only whether they are locked. _isCurrentUser is stored before SetItem because
		/// SetItem decides from it whether to read item progress.
		/// </summary>
		public void Set(UserReadGuard user, State state)
		{
			InventoryItemId = -1;
			
			if (state == null || state.GameData == null)
			{
				return;
			}
			
			switch (state.SlotKind)
			{
				case InventorySlotKind.Active:
					
					// The first allowed item group is shown one-based, for example group 2 shows
					// as 3; 0 means the slot accepts any group. A missing slot record counts as
					// unlocked.
					int intSlotType = state.SlotInfo.InventoryItemGroups.Count == 0 ? 0 : state.SlotInfo.InventoryItemGroups[0] + 1;
					
					SlotType.Set(intSlotType);
					
					break;
				
				case InventorySlotKind.Storage:
				case InventorySlotKind.TempStorage:
					
					UserInventorySlot inventorySlot = InventoryWrapperReadOnly.GetSlot(state.SlotInfo.Id, state.GameData.InventoryData);
					
					Locked.Set(inventorySlot != null && inventorySlot.Locked);
					
					break;
			}

			MarkAsWizardTarget(false);
			
			SlotId = state.SlotInfo.Id;
			
			IsTemporary.Set(state.IsTemporary);
			
			_onSelected = state.OnClick;
			
			_onExpired = state.OnExpired;
			
			_isCurrentUser = state.IsCurrentUser;
			
			IsClickable.Set(_isCurrentUser);
			
			SetItem(user, state.GameData, state.SlotInfo.Id);
			
			MarkAsDirty();
		}
		
		protected override void Refresh(UserReadGuard user)
		{
			if (!_isCurrentUser)
			{
				return;
			}
			
			// Per-tick updates are needed only while something is building, or while a temporary
			// slot holds an item or chest that can expire.
			if (InProgress || IsTemporary && (ContainsChest || ContainsItem))
			{
				Subscriber.EnableOnNormalized(user);
			}

			SetTimer(user, _item.Get(user));
		}
		
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if (!_isCurrentUser)
			{
				return;
			}
			
			// Once the slot is empty there is nothing left to count down, so per-tick updates
			// stop.
			if (_item.IsNull)
			{
				Subscriber.DisableOnNormalized();
			}
			
			SetTimer(user, _item.Get(user));
		}
		
		/// <summary>
		/// Clears the timer first so an empty, expired or finished slot shows no text. Temporary
		/// slots count down to issue time plus storage time: an item issued at 10:00 with a
		/// two-hour storage time shows 30 minutes at 11:30. When that reaches zero, updates stop
		/// and the expiry callback runs once.
		/// </summary>
		private void SetTimer(UserReadGuard user, SceneObject so)
		{
			Timer.Set(string.Empty);
			
			if (so == null)
			{
				InProgress.Set(false);
				return;
			}
			
			if (IsTemporary)
			{
				TimeSpan storageTime = AppModel.Settings.Features.Inventory.StorageTime;
				DateTime endTime = so.InventoryItemInfo.IssueTime.Add(storageTime);
				TimeSpan t = endTime - user.Normalization.Time;
				
				if (t.TotalSeconds <= 0)
				{
					Subscriber.DisableOnNormalized();
					
					if (_onExpired != null)
					{
						_onExpired();
					}
					
					return;
				}
				
				Timer.Set(FormatHelper.GetDateTimeString(t));
				
				return;
			}
			
			// Without a finish time nothing is building, so no timer is shown and updates stop.
			if (so.ConstructionInfo.ConstructionFinishTime == null)
			{
				Subscriber.DisableOnNormalized();
				
				return;
			}

			TimeSpan? leftTime = so.ConstructionInfo.ConstructionFinishTime - user.Normalization.Time;
			
			if (leftTime.Value.TotalSeconds <= 0)
			{
				Subscriber.DisableOnNormalized();
				
				return;
			}
			
			Timer.Set(FormatHelper.GetDateTimeString(leftTime.Value));
			
			// FreeBoost is 1 when the remaining time is at or below the free boost threshold, and
			// 0 otherwise.
			FreeBoost.Set(leftTime.Value <= ShopWrapperReadOnly.FreeBoostMinutes ? 1 : 0);
		}
		
		public void MarkAsWizardTarget(bool isTarget)
		{
			WizardTarget.Set(isTarget);
		}
		
		/// <summary>
		/// A sealed item is shown as a chest and an unsealed one as an item; an empty slot clears
		/// both flags and cannot be selected. UseHasLowLevel compares against the level in the
		/// given game data, while CanBeSelected uses the reading user's experience level.
		/// </summary>
		protected void SetItem(UserReadGuard user, UserGameData gameData, int slotId)
		{
			UserInventoryData userInventoryData = gameData.InventoryData;
			
			var item = user.Inventory.GetInventoryItemBySlotId(slotId, userInventoryData);

			ContainsChest.Set(item != null && item.InventoryItemInfo.Sealed);

			ContainsItem.Set(item != null && !item.InventoryItemInfo.Sealed);

			UseHasLowLevel.Set(item != null && gameData.Account.Level < item.InventoryItemInfo.MinUserLevel && !ContainsChest);
			
			_item = UserRef.Make(user, item);
			
			if (item == null)
			{
				CanBeSelected.Set(false);
				
				return;
			}
			
			SealedInventoryItemData sealedInventoryItemData;
			
			if (!item.InventoryItemInfo.Sealed)
			{
				CurrentLevel.Set(item.Level);
				
				if (_isCurrentUser)
				{
					SetItemProgress(item);
				}
				
				InventoryItem.Set(item.TypeId);
				
				// Without type data the method stops here, so CanBeSelected is not updated and
				// InventoryItemId stays -1 from Set.
				if (item.Type == null)
				{
					return;
				}
				
				Rareness.Set((int)item.Type.InventoryItemInfo.Rareness);
			}
			else
			{
				sealedInventoryItemData = user.Inventory.GetSealedDataById(item.Id, userInventoryData);
				
				Rareness.Set((int)sealedInventoryItemData.Rareness);
				// The chest race is the number of troop groups the sealed item affects.
				ChestRace.Set(sealedInventoryItemData.AffectedTroopsGroups.Count);
			}
			
			bool isLowLevel = user.Experience.Level < item.InventoryItemInfo.MinUserLevel;
			
			// Only an unsealed item that is not building and whose level requirement the user
			// meets can be selected.
			CanBeSelected.Set(ContainsItem && !InProgress && !ContainsChest && !isLowLevel);
			
			InventoryItemId = item.Id;
		}
		
		/// <summary>
		/// Marking the cell dirty while the item is building makes Refresh run, which switches on
		/// the per-tick timer.
		/// </summary>
		protected void SetItemProgress(SceneObject item)
		{
			InProgress.Set(item.InProgress);
			
			if (InProgress)
			{
				MarkAsDirty();
			}
			
			IsDestruction.Set(InProgress && item.ConstructionInfo.IsDestruction);
		}
		
		/// <summary>
		/// The callback runs first, so the parent can deselect other cells before this one is
		/// marked. An empty locked slot opens the unlock popup instead.
		/// </summary>
		public void OnSelect()
		{
			if (_onSelected != null)
			{
				_onSelected(this);
			}
			
			if (ContainsChest || ContainsItem)
			{
				Selected.Set(true);
			}
			else if (Locked)
			{
				AppViewModel.Popups.Open(PopupType.InventorySlotsUnlockPopup);
			}
		}
		
		public void OnBoost()
		{
			OnSelect();
		}
		
		/// <summary>
		/// Everything Set needs for one slot; GameData must not be null or Set leaves the cell
		/// unchanged.
		/// </summary>
		public class State
		{
			public bool IsTemporary;
			
			public InventorySlotInfo SlotInfo;
			
			public Action<InventorySlotItem> OnClick;
			
			public Action OnExpired;
			
			public InventorySlotKind SlotKind;
			
			public UserGameData GameData;
			
			public bool IsCurrentUser;
		}
	}
}
