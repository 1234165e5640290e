/*
 * Places a stored external building into a new external slot at a given map position. Validate
 * checks the slot and then the building, and keeps the building for the later steps. PreEdit marks
 * the building as deploying, gives it a construction window, allocates the slot, links the
 * building to it and schedules a local notification. Undo reverses each of those changes. Validate
 * must run on the same instance before PreEdit or Undo, because both read the fields it fills.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots.Commands {
	using System;
	using System.Linq;

	using Assets.Core.Model.Common.Errors;
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Assets.Core.Model.Gameplay.Map;
	using Assets.Core.Model.Gameplay.Normalization;
	using Assets.Core.Model.Gameplay.Static;
	using Assets.Core.Model.Network.GameServer;

	using Json;

	using Void = Assets.Core.Model.Network.GameServer.Void;

	/// <summary>
	/// Internal command for ExternalBuilding deploy.
	/// </summary>
	public class DeployExternalBuildingCmd : UserEditCmd<DeployExternalBuildingCmd.Input, Void> {

		/// <summary>
		/// Filled by ValidateBuilding; PreEdit and Undo use it without looking it up again.
		/// </summary>
		private ExternalBuilding _building;
		/// <summary>
		/// Filled only by PreEdit's slot allocation; Undo removes the slot by this Id.
		/// </summary>
		private ExternalSlot _slot;

		public DeployExternalBuildingCmd(int id, MapPos mapPos) {
			const string COMMAND = "DeployExternalBuilding";
			var input = new Input();
			input.BuildingId = id;
			input.MapPos = mapPos;
			this.Init(COMMAND, input);
		}

		/// <summary>
		/// Slot checks run before the building lookup, so a full or taken position is reported even
		/// when the building id is unknown.
		/// </summary>
		protected override void Validate(UserReadGuard user, DeployExternalBuildingCmd.Input input) {
			this.ValidateSlot(user, input);
			this.ValidateBuilding(user, input);
		}

		protected override void PreEdit(UserEditGuard user, DeployExternalBuildingCmd.Input input) {
			base.PreEdit(user, input);
			this._building.IsDeploying = true;
			// The deploy time comes from the current level's entry (index Level - 1), and level 0
			// falls back to entry 0. For example, Level 3 reads LevelInfos[2], and Level 0 reads
			// LevelInfos[0].
			int level = this._building.ConstructionInfo.Level != 0 ? this._building.ConstructionInfo.Level - 1 : 0;
			var levelInfo = this._building.Type.LevelInfos[level];
			// The time uses ReviveMinutes, not ConstructionMinutes. For example, 30 minutes gives
			// 30 × 60 × 10,000,000 = 18,000,000,000 ticks.
			var constructionTicks = TimeSpan.FromMinutes(levelInfo.ReviveMinutes).Ticks;
			this._building.ConstructionInfo.ConstructionStartTime = user.Normalization.Time;
			this._building.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(user.Normalization.Time.AddTicks(constructionTicks));
			// The slot is allocated only after the timers are set. Its Id in SlotId is what makes
			// ValidateBuilding reject a second deploy of the same building.
			this._slot = user.ExternalBuildings.AllocateSlot(input.MapPos, ExternalSlotKindId.Building);
			this._building.SlotId = this._slot.Id;
			AppModel.LocalNotifications.ScheduleExternalBuildingDeployed(this._building.Id, this._building.ConstructionInfo.ConstructionFinishTime.Value);
			// Buy availability and change listeners are refreshed after every model change, the
			// same way in PreEdit and Undo.
			user.Buying.Update(true, true);
			user.ExternalBuildings.OnChanged.Enqueue();
		}

		/// <summary>
		/// Clears the slot, the deploying flag, both times and SlotId, then recomputes bonuses and
		/// cancels the notification that PreEdit scheduled.
		/// </summary>
		protected override Boolean Undo(UserEditGuard user, DeployExternalBuildingCmd.Input input) {
			user.ExternalBuildings.RemoveSlot(this._slot.Id);
			this._building.IsDeploying = false;
			this._building.ConstructionInfo.ConstructionStartTime = null;
			this._building.ConstructionInfo.ConstructionFinishTime = null;
			this._building.SlotId = null;
			user.ExternalBuildings.UpdateBonuses(this._building);
			AppModel.LocalNotifications.CancelExternalBuilding(this._building.Id);
			user.Buying.Update(true, true);
			user.ExternalBuildings.OnChanged.Enqueue();
			return base.Undo(user, input);
		}

		private void ValidateSlot(UserReadGuard user, DeployExternalBuildingCmd.Input input) {
			var slots = user.ExternalBuildings.GetAllSlots();
			if (slots.Count >= AppModel.Settings.Features.ExternalSlots.SlotsCountLimit) {
				throw new ClientLogicException(ErrorCode.ExternalSlot_SlotsLimitReached, "ExternalSlots limit reached");
			}
			// Indexed by the current slot count, so with 2 existing slots this reads
			// SlotUnlockLevels[2], the level needed for the third. The limit check above runs
			// first, so the index is below SlotsCountLimit here.
			if (AppModel.Settings.Features.ExternalSlots.SlotUnlockLevels[(slots.Count)] > user.Experience.Level) {
				throw new ClientLogicException(ErrorCode.ExternalSlot_UserLowLevel, "User have low level to allocate next ExternalSlot");
			}
			// A position counts as taken when any existing slot's Pos equals the requested MapPos.
			if (slots.Any(x => x.Pos.Equals(input.MapPos))) {
				throw new ClientLogicException(ErrorCode.ExternalSlot_SlotIsTaken, "Slot is taken");
			}
		}

		private void ValidateBuilding(UserReadGuard user, DeployExternalBuildingCmd.Input input) {
			this._building = user.ExternalBuildings.GetBuildingById(input.BuildingId);
			if (this._building == null) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_BuildingNotFound, "ExternalBuilding not found");
			}
			var externalBuildingType = StaticData.Current.ExternalSlotsData.GetExternalBuildingType(this._building.TypeId);
			if (externalBuildingType == null) {
				throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid ExternalBuilding type");
			}
			// A building that already has a slot is already deployed and cannot be deployed twice.
			if (this._building.SlotId!= null) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_AlreadyActive, "ExternalBuilding is already active");
			}
		}

		public class Input {
			[JsonAttribute("i")]
			public Int32 BuildingId;
			[JsonAttribute("m")]
			public MapPos MapPos;

			public Input() {}
		}
	}
}
