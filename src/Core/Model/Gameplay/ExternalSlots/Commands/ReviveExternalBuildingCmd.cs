/*
 * Starts the revival of a broken external building. Validate accepts only a found, valid-type
 * building that is broken. PreEdit sets a local construction window from the current level's
 * ReviveMinutes. Edit replaces that window with the one in the returned Output and schedules a
 * revive notification. EditOnFullUserRefresh only reschedules the notification from the times
 * already on the building. Undo clears the window. Each change to the model is followed by
 * recomputing bonuses, refreshing buy state and queuing OnChanged.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots.Commands {
	using System;

	using Assets.Core.Model.Common.Errors;
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Assets.Core.Model.Gameplay.Normalization;
	using Assets.Core.Model.Gameplay.Static;
	using Assets.Core.Model.Network.GameServer;

	using Json;

	/// <summary>
	/// Internal command for ExternalBuilding revive.
	/// </summary>
	public class ReviveExternalBuildingCmd : UserEditCmd<ReviveExternalBuildingCmd.Input, ReviveExternalBuildingCmd.Output> {

		/// <summary>
		/// Looked up again in PreEdit rather than in Validate. Edit, EditOnFullUserRefresh and Undo
		/// all use it, so PreEdit must run before them on this instance.
		/// </summary>
		private ExternalBuilding _building;

		public ReviveExternalBuildingCmd(Int32 id) {
			const string COMMAND = "ReviveExternalBuilding";
			var input = new Input();
			input.Id = id;
			this.Init(COMMAND, input);
		}

		protected override void Validate(UserReadGuard user, ReviveExternalBuildingCmd.Input input) {
			var building = user.ExternalBuildings.GetBuildingById(input.Id);
			if (building == null) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_BuildingNotFound, "ExternalBuilding not found");
			}
			var externalBuildingType = StaticData.Current.ExternalSlotsData.GetExternalBuildingType(building.TypeId);
			if (externalBuildingType == null) {
				throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid ExternalBuilding type");
			}
			// Only a broken building can be revived; a working one is rejected as already active.
			if (!building.IsBroken) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_AlreadyActive, "ExternalBuilding is already active");
			}
		}

		protected override void PreEdit(UserEditGuard user, ReviveExternalBuildingCmd.Input input) {
			base.PreEdit(user, input);

			this._building = user.ExternalBuildings.GetBuildingById(input.Id);
			var level = this._building.ConstructionInfo.Level;
			// Uses the entry for the building's current level, since revival keeps the level. For
			// example, Level 2 reads LevelInfos[1].
			var levelInfo = this._building.Type.LevelInfos[level - 1];
			var constructionTicks = TimeSpan.FromMinutes(levelInfo.ReviveMinutes).Ticks;

			this._building.ConstructionInfo.ConstructionStartTime = user.Normalization.Time;
			// The finish time is normalized. For example, with ReviveMinutes 15, the window is
			// start plus 15 minutes, passed through Normalizer.NormalizeTime.
			this._building.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(user.Normalization.Time.AddTicks(constructionTicks));
			user.ExternalBuildings.UpdateBonuses(this._building);
			user.Buying.Update(true, true);
			user.ExternalBuildings.OnChanged.Enqueue();
		}

		protected override void Edit(UserEditGuard user, ReviveExternalBuildingCmd.Input input, ReviveExternalBuildingCmd.Output output) {
			// The times from the Output replace the ones PreEdit computed, so the building matches
			// the returned state.
			this._building.ConstructionInfo.ConstructionStartTime = output.Building.ConstructionInfo.ConstructionStartTime;
			this._building.ConstructionInfo.ConstructionFinishTime = output.Building.ConstructionInfo.ConstructionFinishTime;
			// A notification is scheduled only when there is a finish time; if the Output has
			// none, nothing is scheduled.
			if (this._building.ConstructionInfo.ConstructionFinishTime.HasValue) {
				AppModel.LocalNotifications.ScheduleExternalBuildingRevived(this._building.Id, this._building.ConstructionInfo.ConstructionFinishTime.Value);
			}
			user.ExternalBuildings.UpdateBonuses(this._building);
			user.Buying.Update(true, true);
			user.ExternalBuildings.OnChanged.Enqueue();
		}

		/// <summary>
		/// Touches no model state. It only reschedules the notification from whatever finish time
		/// the building already has.
		/// </summary>
		protected override void EditOnFullUserRefresh(UserEditGuard user, ReviveExternalBuildingCmd.Input input, ReviveExternalBuildingCmd.Output output) {
			if (this._building.ConstructionInfo.ConstructionFinishTime.HasValue) {
				AppModel.LocalNotifications.ScheduleExternalBuildingRevived(this._building.Id, this._building.ConstructionInfo.ConstructionFinishTime.Value);
			}
		}

		protected override Boolean Undo(UserEditGuard user, ReviveExternalBuildingCmd.Input input) {
			// Nulling both times undoes PreEdit; the level is left untouched because revival never
			// changed it.
			this._building.ConstructionInfo.ConstructionStartTime = null;
			this._building.ConstructionInfo.ConstructionFinishTime = null;
			user.ExternalBuildings.UpdateBonuses(this._building);
			user.Buying.Update(true, true);
			user.ExternalBuildings.OnChanged.Enqueue();
			return base.Undo(user, input);
		}

		public class Input {
			[JsonAttribute("i")]
			public Int32 Id;

			public Input() {}
		}

		public class Output {
			[JsonAttribute("b")]
			public ExternalBuilding Building;

			public Output() {}
		}
	}
}
