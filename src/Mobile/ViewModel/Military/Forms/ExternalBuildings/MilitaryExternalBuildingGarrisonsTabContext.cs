/*
 * Shows the troops stationed in one external building and opens the troop-sending form aimed at
 * that building's slot. The form context calls Set with the building, which marks this tab dirty.
 * Refresh then rebuilds the unit list, updates the flags and stores a reference to the slot.
 * Refresh runs again when buildings or unit states change. Send, reached through OnSendTroops or
 * OnReturnYoursTroops, uses that stored reference and does nothing until Refresh has recorded it.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Military.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Military.Helpers;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings
{
	public class MilitaryExternalBuildingGarrisonsTabContext : RefreshableContext, ISettableContext<MilitaryExternalBuildingFormContext.Data>
	{
		private ExternalBuilding _building;
		private UserRef<ExternalSlot> _buildingSlotRef;

		public readonly TroopsSendingBonusContext Bonus = new TroopsSendingBonusContext();
		public readonly ContextList<MilitaryTroopInSectorItemContext> UnitList = new ContextList<MilitaryTroopInSectorItemContext>();
		public readonly BoolProperty CanBeReturned = new BoolProperty();

		public void Set(MilitaryExternalBuildingFormContext.Data data)
		{
			_building = data.Building;
			// Clearing the old slot reference means Send cannot target the previous building
			// before Refresh runs for the new one.
			_buildingSlotRef.Reset();
			MarkAsDirty();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.ExternalBuildings.OnChanged);
			Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// A building without a slot has no target, so the slot reference is cleared and Send
			// does nothing.
			if (_building == null || _building.SlotId == null)
			{
				_buildingSlotRef.Reset();
				return;
			}

			var slotId = _building.SlotId.Value;
			// The in-sector group is built into a list once, because it is both counted for
			// CanBeReturned and placed ahead of the outside-sector units in UnitList.
			var unitIsInSector = ExternalBuildingsHelper.GetTroopsInExternalBuilding(user, slotId, true).ToList();
			var unitIsOutsideSector = ExternalBuildingsHelper.GetTroopsInExternalBuilding(user, slotId, false);
			var unitListData = unitIsInSector.Concat(unitIsOutsideSector);
			UnitList.Set(user, unitListData);

			var slot = user.ExternalBuildings.GetSlotById(slotId);
			if (slot != null)
			{
				// Stored as a reference so Send can resolve the slot later under its own read
				// guard. If the slot is not found, the reference is cleared.
				_buildingSlotRef = UserRef.Make(user, slot);
			}
			else
			{
				_buildingSlotRef.Reset();
			}

			// Returning is offered only when at least one unit is in the in-sector group.
			CanBeReturned.Set(unitIsInSector.Count > 0);
			// The bonus display is always set up as a usual-state reinforcement, whichever button
			// is used later.
			Bonus.Set(TroopsSendingContext.FormStates.Usual, TroopsOrderId.Reinforcement);
		}

		private void Send(TroopsOrderId orderId, TroopsHelpers.TroopsFilterCategories category)
		{
			if (_buildingSlotRef.IsNull)
			{
				return;
			}

			ExternalSlot externalSlotId;
			// The slot is resolved under a short-lived read guard that is disposed before the form
			// opens. Only the resolved slot's values are used afterwards.
			using (var user = AppModel.ReadUser())
			{
				externalSlotId = _buildingSlotRef.Get(user);
			}

			// The form targets the slot's map entity, slot id and position for the current user,
			// with no troops preselected.
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsHelpers.TroopsFilterHelper.FilterSettings
				{
					OwnerId = AppModel.UserId,
					TargetId = externalSlotId.GetMapId().EntityId,
					ExternalSlotId = externalSlotId.Id,
					TargetPosition = externalSlotId.Pos
				},
				Filter = new TroopsHelpers.TroopsFilterHelper.Filter
				{
					CategoryFilter = category
				},
				OrderId = orderId,
				SelectedBunkerTroops = null,
				SelectedSectorTroopsPayload = null,
				FromGlobalMap = false
			});
		}

		protected void OnSendTroops()
		{
			// Reinforcing lists all of the current user's troops as candidates.
			Send(TroopsOrderId.Reinforcement, TroopsHelpers.TroopsFilterCategories.ThisUserAll);
		}

		protected void OnReturnYoursTroops()
		{
			// Returning limits candidates to allied units already in the external building.
			Send(TroopsOrderId.Return, TroopsHelpers.TroopsFilterCategories.AllyUnitInExternalBuilding);
		}
	}
}
