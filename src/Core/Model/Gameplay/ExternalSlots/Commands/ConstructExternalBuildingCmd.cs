using System;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.ExternalSlots.Commands;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.ExternalSlots.Commands
{
	/// <summary>
	/// Holds the building, its charged price and its slot id between steps so Undo can reverse
	/// exactly what PreEdit did.
	/// </summary>
	public class ConstructExternalBuildingCmd: UserEditCmd<ConstructExternalBuildingCmd.Input, ConstructExternalBuildingCmd.Output>
	{
		public class Input
		{
			/// <summary>
			/// Short keys "i" and "m" are the JSON names the input is serialized under.
			/// </summary>
			[JsonAttribute("i")] public ExternalBuildingTypeId TypeId;
			[JsonAttribute("m")] public MapPos MapPos;
		}

		public class Output
		{
			[JsonAttribute("b")] public ExternalBuilding Building;
			[JsonAttribute("p")] public ExternalBuildingPrice Price;
		}

		private ExternalBuildingPrice _price;
		private ExternalBuilding _building;
		private int _slotId;

		public ConstructExternalBuildingCmd(ExternalBuildingTypeId typeId, MapPos mapPos)
		{
			Input input = new Input();
			input.TypeId = typeId;
			input.MapPos = mapPos;
			base.Init("ConstructExternalBuilding", input);
		}

		protected override void Validate (UserReadGuard user, Input input)
		{
			ValidateSlot(user, input);
			ValidateBuilding(user, input);
		}

		protected override void PreEdit (UserEditGuard user, Input input)
		{
			base.PreEdit (user, input);

			ExternalSlot slot = user.ExternalBuildings.AllocateSlot(input.MapPos, ExternalSlotKindId.Building);

			_building = user.ExternalBuildings.AddBuilding(input.TypeId, slot.Id);
			
			// The price of the first level is cloned so the amount charged here can later be
			// compared with the output price and refunded as a whole in Undo.
			_price = _building.Type.LevelInfos[0].Price.Clone();
			_slotId = slot.Id;

			user.ExternalBuildings.SubstractPrice(_price);
			user.Buying.Update(true,true);
			user.ExternalBuildings.OnChanged.Enqueue();
		}

		protected override void Edit (UserEditGuard user, Input input, Output output)
		{
			// When the output price differs from what was charged, the gap between the two, as
			// _price.Substract(output.Price) computes it, is refunded. The rest of the charge
			// stands.
			if(!_price.Equals(output.Price))
			{
				user.ExternalBuildings.RefundPrice(_price.Substract(output.Price));
			}

			// Construction times are taken from the output building, and a local notification is
			// scheduled only when a finish time exists.
			_building.ConstructionInfo.ConstructionStartTime = output.Building.ConstructionInfo.ConstructionStartTime;
			_building.ConstructionInfo.ConstructionFinishTime = output.Building.ConstructionInfo.ConstructionFinishTime;
			if(_building.ConstructionInfo.ConstructionFinishTime.HasValue)
				AppModel.LocalNotifications.ScheduleExternalBuilding(_building.Id, _building.ConstructionInfo.ConstructionFinishTime.Value);

			user.Buying.Update(true,true);
			user.ExternalBuildings.OnChanged.Enqueue();
		}

		/// <summary>
		/// On a full user refresh only the notification is scheduled again. Price and times are not
		/// touched here.
		/// </summary>
		protected override void EditOnFullUserRefresh (UserEditGuard user, Input input, Output output)
		{
			if(_building.ConstructionInfo.ConstructionFinishTime.HasValue)
				AppModel.LocalNotifications.ScheduleExternalBuilding(_building.Id, _building.ConstructionInfo.ConstructionFinishTime.Value);
		}

		/// <summary>
		/// Reverses PreEdit by freeing the slot, removing the building and refunding the full
		/// cloned price, not any adjusted amount.
		/// </summary>
		protected override bool Undo (UserEditGuard user, Input input)
		{
			user.ExternalBuildings.RemoveSlot (_slotId);
			user.ExternalBuildings.RemoveBuidling (_building);
			user.ExternalBuildings.RefundPrice (_price);
			user.Buying.Update (true, true);
			user.ExternalBuildings.OnChanged.Enqueue ();

			return base.Undo (user, input);
		}

		/// <summary>
		/// When GetAllSlots returns null, all three checks are skipped. Otherwise the slot count is
		/// first checked against the limit, and then used as the index into SlotUnlockLevels, so
		/// with two existing slots, entry 2 is the level required for the third. A position already
		/// used by another slot is also rejected.
		/// </summary>
		private void ValidateSlot(UserReadGuard user, Input input)
		{
			UserGameData data = user.RawGameData;

			var slots = user.ExternalBuildings.GetAllSlots();
			if(slots != null && slots.Count >= AppModel.Settings.Features.ExternalSlots.SlotsCountLimit)
				throw new ClientLogicException(ErrorCode.ExternalSlot_SlotsLimitReached,"ExternalSlots limit reached");

			if (slots != null && AppModel.Settings.Features.ExternalSlots.SlotUnlockLevels[slots.Count] > data.Account.Level)
				throw new ClientLogicException(ErrorCode.ExternalSlot_UserLowLevel,"User have low level to allocate next ExternalSlot");

			if (slots != null && slots.Any(x => x.Pos.Equals(input.MapPos)))
				throw new ClientLogicException(ErrorCode.ExternalSlot_SlotIsTaken,"Slot is taken");
		}

		/// <summary>
		/// Checks run in order: no other construction may be in progress, the type must exist in
		/// static data, no building of this type may exist (a null building list is also rejected),
		/// the level-0 price must be affordable, and the building's Buyable status must be
		/// CanBeBought.
		/// </summary>
		private void ValidateBuilding(UserReadGuard user, Input input)
		{
			if (user.ExternalBuildings.IsConstructionInProgress())
				throw new ClientLogicException(ErrorCode.ExternalBuilding_ConstructionInProgress, "ExternalBuilding construction already in progress");

			ExternalBuildingType type = StaticData.Current.ExternalSlotsData.GetExternalBuildingType(input.TypeId);
			if(type == null)
				throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType,"Invalid ExternalBuilding type");

			var buildings = user.ExternalBuildings.GetAllBuildings();
			if (buildings == null || buildings.Any(x => x.TypeId == input.TypeId))
				throw new ClientLogicException(ErrorCode.ExternalBuilding_ValidateConstructFailed,"Already constructed building");

			var levelInfo = type.LevelInfos[0];
			if(!user.ExternalBuildings.CanSubstractPrice(levelInfo.Price))
				throw new ClientLogicException(ErrorCode.ExternalBuilding_NotEnoughResources, "Not enough resources to construct ExternalBuilding");

			// The indexer is called with the type id cast to int, not a building id.
			ExternalBuilding building = user.ExternalBuildings[(int) input.TypeId];
			if(building.Buyable.Status != BuyableStatus.CanBeBought)
				throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Buy validation failed (error {0})", building.Buyable.Status);
		}
	}
}
