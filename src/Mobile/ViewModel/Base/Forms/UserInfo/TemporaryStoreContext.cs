/*
 * Builds the list of temporary storage slot cells for the current user, ordered so that occupied
 * slots come first, oldest item first. Each cell is marked temporary, so it counts down its item's
 * storage time and calls the expiry callback when that time ends. The parent passes its selection
 * and expiry callbacks to Set before the list is built, and can later clear the selection on cells
 * that match a condition.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Core.Model;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.Model.Gameplay.Common.SceneObjects;
	using Assets.Core.Model.Gameplay.Inventory;
	using Assets.Core.Model.Gameplay.Inventory.Data;
	using Assets.Core.Model.Gameplay.Shop;
	using Assets.Core.Model.Gameplay.Static;
	using Assets.Core.Model.Gameplay.Users.Data;
	using Assets.Core.ViewModel;

	public class TemporaryStoreContext : SimpleContext
	{
		public readonly ContextList<InventorySlotItem> Slots = new ContextList<InventorySlotItem>();
		
		/// <summary>
		/// Both callbacks are stored before the list is filled because GetSlots reads them lazily
		/// while each State is built.
		/// </summary>
		public void Set(UserReadGuard user, Action<InventorySlotItem> onSelected, Action OnExpired)
		{
			_onSelected = onSelected;
			_onExpired = OnExpired;
			
			Slots.Set(user, GetSlots(user));
		}
		
		IEnumerable<InventorySlotItem.State> GetSlots(UserReadGuard user)
		{
			foreach (InventorySlotInfo slot in GetTemporaryInventorySlots(user))
			{
				yield return new InventorySlotItem.State
				{
					IsTemporary = true,
					SlotInfo = slot,
					OnClick = _onSelected,
					OnExpired = _onExpired,
					SlotKind = InventorySlotKind.TempStorage,
					GameData = user.RawGameData,
					IsCurrentUser = true
				};
			}
		}
		
		/// <summary>
		/// Splits the temporary slots into unlocked slots holding an item and all others, then
		/// sorts the first group by item issue time. For example, items issued at 9:00 and 8:00
		/// come out as 8:00 then 9:00, followed by empty or locked slots in static-data order.
		/// </summary>
		private static IEnumerable<InventorySlotInfo> GetTemporaryInventorySlots (UserReadGuard user)
		{
			List<InventorySlotInfo> itemsWithInventory = new List<InventorySlotInfo>();
			List<InventorySlotInfo> itemsWithoutInventory = new List<InventorySlotInfo>();
			
			foreach (InventorySlotInfo itemSlot in StaticData.Current.InventoryData.GetSlots(InventorySlotKind.TempStorage))
			{
				var slot = user.Inventory.GetSlot(itemSlot.Id);
				
				if (slot != null && !slot.Locked)
				{
					var item = user.Inventory.GetInventoryItemBySlotId(itemSlot.Id);
					
					if (item != null)
					{
						itemsWithInventory.Add(itemSlot);
						continue;
					}
				}

				itemsWithoutInventory.Add(itemSlot);
			}

			// The lookup is repeated here because only slots already known to hold an item reach
			// this sort, so item is never null.
			itemsWithInventory = itemsWithInventory.OrderBy(itemSlot =>
				{
					var item = user.Inventory.GetInventoryItemBySlotId(itemSlot.Id);

					return item.InventoryItemInfo.IssueTime;
				}).ToList();
			
			itemsWithInventory.AddRange(itemsWithoutInventory);
			
			return itemsWithInventory;
		}

		public void DeselectByCondition(Func<InventorySlotItem, bool> predicate)
		{
			foreach (var item in Slots.List.Where(predicate))
			{
				item.Deselect();
			}
		}

		private Action<InventorySlotItem> _onSelected;
		
		private Action _onExpired;
	}
}
