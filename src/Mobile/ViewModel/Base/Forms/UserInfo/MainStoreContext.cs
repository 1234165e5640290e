/*
 * Builds the list of permanent storage slot cells for the current user, one for each Storage slot
 * in static inventory data, and lets the parent clear the selection on cells that match a
 * condition.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Core.Model;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.Model.Gameplay.Inventory;
	using Assets.Core.Model.Gameplay.Inventory.Data;
	using Assets.Core.Model.Gameplay.Static;
	using System;
	using Assets.Core.Model.Gameplay.Users.Data;
	using Assets.Core.ViewModel;
	
	public class MainStoreContext : SimpleContext
	{
		public readonly ContextList<InventorySlotItem> Slots = new ContextList<InventorySlotItem>();

		/// <summary>
		/// The callback is stored before the list is filled because GetSlots reads it lazily while
		/// each State is built.
		/// </summary>
		public void Set (UserReadGuard user, Action<InventorySlotItem> onSelected)
		{
			_onSelected = onSelected;
			
			Slots.Set(user, GetSlots(user));
		}

		IEnumerable<InventorySlotItem.State> GetSlots(UserReadGuard user)
		{
			foreach (InventorySlotInfo slot in StaticData.Current.InventoryData.InventorySlots.Where(s => s.Kind == InventorySlotKind.Storage))
			{
				yield return new InventorySlotItem.State
				{
					SlotInfo = slot,
					OnClick = _onSelected,
					SlotKind = InventorySlotKind.Storage,
					GameData = user.RawGameData,
					IsCurrentUser = true
				};
			}
		}

		/// <summary>
		/// Lets the parent clear selection and comparison marks, for example on every cell except
		/// the one just clicked.
		/// </summary>
		public void DeselectByCondition(Func<InventorySlotItem, bool> predicate)
		{
			foreach (var item in Slots.List.Where(predicate))
			{
				item.Deselect();
			}
		}

		private Action<InventorySlotItem> _onSelected;
	}
}
