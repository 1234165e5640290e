/*
 * Charges for the next level of an external building and starts its construction. Validate allows
 * only one construction at a time, checks that the building exists, has a valid type, is below its
 * maximum level, can be afforded and can be bought. PreEdit charges a copy of the next level's
 * price and starts the construction timer. Edit takes the level and times from the Output and
 * refunds any difference between the charged price and Output.Price. Undo refunds the full charge.
 * PreEdit must run before Edit or Undo because both use the fields it fills.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots.Commands {
	using System;
	using System.Linq;

	using Json;

	using Assets.Core.Model.Common.Errors;
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Assets.Core.Model.Gameplay.Normalization;
	using Assets.Core.Model.Gameplay.Static;
	using Assets.Core.Model.Gameplay.Users;
	using Assets.Core.Model.Network.GameServer;

	/// <summary>
	/// Internal command for ExternalBuilding construction.
	/// </summary>
	public class UpgradeExternalBuildingCmd : UserEditCmd<UpgradeExternalBuildingCmd.Input, UpgradeExternalBuildingCmd.Output> {

		/// <summary>
		/// A copy of the charged price. Undo refunds it in full. Edit may turn it, in place, into
		/// the refunded difference.
		/// </summary>
		private ExternalBuildingPrice _price;
		private ExternalBuilding _building;

		public UpgradeExternalBuildingCmd(Int32 id) {
			const string COMMAND = "UpgradeExternalBuilding";
			var input = new Input();
			input.Id = id;
			this.Init(COMMAND, input);
		}

		protected override void Validate(UserReadGuard user, UpgradeExternalBuildingCmd.Input input) {
			// Any construction already in progress blocks a new one, whichever building it belongs
			// to.
			if (user.ExternalBuildings.IsConstructionInProgress()) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_ConstructionInProgress, "ExternalBuilding construction already in progress");
			}
			var building = user.ExternalBuildings.GetBuildingById(input.Id);
			if (building == null) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_BuildingNotFound, "ExternalBuilding not found");
			}
			var externalBuildingType = StaticData.Current.ExternalSlotsData.GetExternalBuildingType(building.TypeId);
			if (externalBuildingType == null) {
				throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid ExternalBuilding type");
			}
			var lvl = building.ConstructionInfo.Level;
			// LevelInfos[Level] describes the next level, so Level equal to the count means there
			// is no next level. For example, with 3 entries, Level 2 reads LevelInfos[2] and Level
			// 3 is rejected.
			if (lvl >= externalBuildingType.LevelInfos.Count) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_MaximumLevelReached, "ExternalBuilding maximum level reached");
			}
			var levelInfo = externalBuildingType.LevelInfos[lvl];
			if (!user.ExternalBuildings.CanSubstractPrice(levelInfo.Price)) {
				throw new ClientLogicException(ErrorCode.ExternalBuilding_NotEnoughResources, "Not enough resources to construct ExternalBuilding");
			}
			// Buy status is checked last, after the resource check; any status other than
			// CanBeBought fails and is included in the message.
			if (building.Buyable.Status != BuyableStatus.CanBeBought) {
				throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought,
					"Buy validation failed (error {0})", building.Buyable.Status
				);
			}
		}

		protected override void PreEdit(UserEditGuard user, UpgradeExternalBuildingCmd.Input input) {
			base.PreEdit(user, input);

			this._building = user.ExternalBuildings.GetBuildingById(input.Id);
			var level = this._building.ConstructionInfo.Level;
			// Unlike Revive and Deploy, this uses index Level, which is the entry for the level
			// being built.
			var levelInfo = this._building.Type.LevelInfos[level];
			// Cloned so that the later Substract in Edit changes this copy and not the static
			// LevelInfos entry.
			this._price = levelInfo.Price.Clone();
			user.ExternalBuildings.SubstractPrice(this._price);
			// Upgrades use ConstructionMinutes, whereas Deploy and Revive use ReviveMinutes.
			var constructionTicks = TimeSpan.FromMinutes(levelInfo.ConstructionMinutes).Ticks;

			this._building.ConstructionInfo.ConstructionStartTime = user.Normalization.Time;
			this._building.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(user.Normalization.Time.AddTicks(constructionTicks));
			user.ExternalBuildings.UpdateBonuses(this._building);

			user.Buying.Update(true, true);
			user.ExternalBuildings.OnChanged.Enqueue();
		}

		protected override void Edit(UserEditGuard user, UpgradeExternalBuildingCmd.Input input, UpgradeExternalBuildingCmd.Output output) {
			// Substract changes _price in place and returns it. For example, if 100 screws were
			// charged and Output.Price has 80, 20 screws are refunded and _price then holds 20.
			if (!this._price.Equals(output.Price)) {
				user.ExternalBuildings.RefundPrice(this._price.Substract(output.Price));
			}
			// The level is taken from the Output, not increased locally; PreEdit never changed it.
			this._building.ConstructionInfo.Level = output.Building.ConstructionInfo.Level;
			this._building.ConstructionInfo.ConstructionStartTime = output.Building.ConstructionInfo.ConstructionStartTime;
			this._building.ConstructionInfo.ConstructionFinishTime = output.Building.ConstructionInfo.ConstructionFinishTime;
			if (this._building.ConstructionInfo.ConstructionFinishTime.HasValue) {
				AppModel.LocalNotifications.ScheduleExternalBuilding(this._building.Id, this._building.ConstructionInfo.ConstructionFinishTime.Value);
			}
			user.ExternalBuildings.UpdateBonuses(this._building);
			user.Buying.Update(true, true);
			user.ExternalBuildings.OnChanged.Enqueue();
		}

		protected override void EditOnFullUserRefresh(UserEditGuard user, UpgradeExternalBuildingCmd.Input input, UpgradeExternalBuildingCmd.Output output) {
			if (this._building.ConstructionInfo.ConstructionFinishTime.HasValue) {
				AppModel.LocalNotifications.ScheduleExternalBuilding(this._building.Id, this._building.ConstructionInfo.ConstructionFinishTime.Value);
			}
		}

		/// <summary>
		/// Refunds the whole of _price, then clears the construction window that PreEdit set.
		/// </summary>
		protected override Boolean Undo(UserEditGuard user, UpgradeExternalBuildingCmd.Input input) {
			user.ExternalBuildings.RefundPrice(this._price);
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
			/// <summary>
			/// The price from the Output. Edit compares it with the locally charged copy to work
			/// out a refund.
			/// </summary>
			[JsonAttribute("p")]
			public ExternalBuildingPrice Price;
			[JsonAttribute("b")]
			public ExternalBuilding Building;
			public Output() {}
		}
	}
}
