/*
 * Moves a deployed external building back to storage and deals with troops tied to its slot.
 * Validate accepts only a found, valid-type, slotted building that is not broken. PreEdit
 * snapshots the building and its slot into an undo state before hiding it. Edit then uses the slot
 * Id from that snapshot to find units. A unit still moving to the slot with troops is unloaded and
 * removed. A unit already in the slot with troops is sent back. Undo restores the state from the
 * snapshot.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots.Commands {
	using System;

	using Assets.Core.Model.Common.Errors;
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Assets.Core.Model.Gameplay.Static;
	using Assets.Core.Model.Gameplay.Units;
	using Assets.Core.Model.Network.GameServer;

	using Json;

	using Void = Assets.Core.Model.Network.GameServer.Void;

	/// <summary>
	/// Internal command for ExternalBuilding hide.
	/// </summary>
	public class HideExternalBuildingCmd : UserEditCmd<HideExternalBuildingCmd.Input, Void> {

		/// <summary>
		/// Set in Validate and used in PreEdit, so Validate must run first on this instance.
		/// </summary>
		private ExternalBuilding _building;
		/// <summary>
		/// Taken before HideBuilding runs, so it holds the building and slot as they were while
		/// deployed. Both Edit and Undo depend on it.
		/// </summary>
		private ExternalBuildingUndoState _undoState;

		public HideExternalBuildingCmd(Int32 id) {
			const string COMMAND = "HideExternalBuilding";
			var input = new Input();
			input.BuildingId = id;
			this.Init(COMMAND, input);
		}

		protected override void Validate(UserReadGuard user, HideExternalBuildingCmd.Input input) {
			this._building = user.ExternalBuildings.GetBuildingById(input.BuildingId);
			if (this._building == null) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_BuildingNotFound, "ExternalBuilding not found");
			}
			if (this._building.SlotId == null) {
				throw new ClientLogicException(ErrorCode.ExternalSlot_SlotNotFound, "ExternalSlot not found");
			}
			var externalBuildingType = StaticData.Current.ExternalSlotsData.GetExternalBuildingType(this._building.TypeId);
			if (externalBuildingType == null) {
				throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid ExternalBuilding type");
			}
			if (this._building.SlotId == null) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_BuildingHideError, "ExternalBuilding already in storage");
			}
			if (this._building.IsBroken) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_BuildingIsBroken, "ExternalBuilding is broken");
			}
		}

		protected override void PreEdit(UserEditGuard user, HideExternalBuildingCmd.Input input) {
			base.PreEdit(user, input);
			// SlotId.Value is safe here only because Validate has already rejected a null SlotId.
			var slot = user.ExternalBuildings.GetSlotById(this._building.SlotId.Value);
			// The snapshot must be taken before HideBuilding. Otherwise the slot and the
			// building's pre-hide state could not be recovered for Edit or Undo.
			this._undoState = new ExternalBuildingUndoState(this._building, slot);
			user.ExternalBuildings.HideBuilding(this._building);
			user.Buying.Update(true, true);
			user.ExternalBuildings.OnChanged.Enqueue();
			user.Notifications.ExternalBuildingInStorage(this._building);
		}

		protected override void Edit(UserEditGuard user, HideExternalBuildingCmd.Input input, Void output) {
			base.Edit(user, input, output);

			// The slot Id comes from the snapshot, not from the building, because the building has
			// already been hidden by this point.
			var unit = user.Units.FindMovingToExernalsSlotUnit(AppModel.UserId, AppModel.UserId, this._undoState.Slot.Id);
			// Only units carrying troops are handled. The HideTroopsToBunker feature decides
			// whether the troops go to the bunker or are unloaded normally. Either way, the unit
			// is then removed.
			if (unit != null && unit.TroopsPayload != null) {
				if (AppModel.Settings.Features.HideTroopsToBunker) {
					user.Units.UnloadToBunker(unit);
				}
				else {
					user.Units.Unload(unit);
				}
				user.Units.Remove(unit);
			}

			var directunit = user.Units.FindInExternalSlotUnit(AppModel.UserId, AppModel.UserId, this._undoState.Slot.Id);
			if (directunit != null && directunit.TroopsPayload != null) {
				// A unit already inside the slot is not removed. It is turned back, and the return
				// trip takes SecondsMovingToSlot seconds starting from the current normalized
				// time.
				directunit.MoveBack(user.Normalization.Time, TimeSpan.FromSeconds(AppModel.Settings.Features.ExternalSlots.SecondsMovingToSlot), false);
			}
		}

		/// <summary>
		/// Restores the building and slot from the PreEdit snapshot and then refreshes buying state
		/// and listeners.
		/// </summary>
		protected override Boolean Undo(UserEditGuard user, HideExternalBuildingCmd.Input input) {
			user.ExternalBuildings.UndoHide(this._undoState);
			user.Buying.Update(true, true);
			user.ExternalBuildings.OnChanged.Enqueue();
			return base.Undo(user, input);
		}

		public class Input {
			[JsonAttribute("i")]
			public Int32 BuildingId;

			public Input() {}
		}
	}
}
