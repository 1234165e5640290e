/*
 * Collects everything an external building has produced and credits it to the user, and can undo
 * that collection. Validate finds the building and rejects any building that has no slot, no prize
 * factory or nothing produced. It also stores the building in _building, which later steps rely
 * on, so it must run first. PreEdit empties the screw factory and the prize factory and credits
 * their contents, keeping copies of both. Edit sends collection notifications from those copies,
 * and Undo uses them to restore the factories and take back what was credited.
 */
using System.Linq;
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.ExternalSlots.Commands;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.ExternalSlots.Commands
{
	public class CollectPrizesCmd: UserEditCmd<CollectPrizesCmd.Input, Void>
	{
		public class Input
		{
			/// <summary>
			/// Serialized under the short JSON key "i"; the building is looked up by this id in
			/// Validate.
			/// </summary>
			[JsonAttribute("i")] public int BuildingId;
		}

		private ExternalBuilding _building;
		private RewardUndoState _rewardUndoState;
		private UserPrize _resultPrize;
		/// <summary>
		/// Snapshot of the produced-prize list taken before it is cleared; Undo puts it back as the
		/// factory's list.
		/// </summary>
		private List<UserPrize> _producedPrizes;
		/// <summary>
		/// Screw count taken before the factory is zeroed, used by Edit's notification and by Undo.
		/// </summary>
		private int _producedScrews;

		public CollectPrizesCmd(int id)
		{
			Input input = new Input();
			input.BuildingId = id;
			base.Init("CollectPrizes", input);
		}

		protected override void Validate(UserReadGuard user, Input input)
		{
			this._building = user.ExternalBuildings.GetBuildingById(input.BuildingId);
			if(this._building == null)
				throw new ClientLogicException(ErrorCode.ExternalBuilding_BuildingNotFound,"ExternalBuilding not found");
			if(!this._building.SlotId.HasValue)
				throw new ClientLogicException(ErrorCode.ExternalSlot_SlotNotFound,"ExternalSlot not found");
			if(_building.BonusConstructionInfo == null)
				throw new ClientLogicException(ErrorCode.ExternalBuilding_CollectPrizeError,"ExternalBuilding has no prize factory");
			if(_building.ProducedBonusesEmpty())
				throw new ClientLogicException(ErrorCode.ExternalBuilding_CollectPrizeError,"ExternalBuilding producedCount = 0");
		}

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			base.PreEdit(user, input);
			if(_building.ScrewsFactory != null)
			{
				// Read before zeroing on the next lines; otherwise Edit and Undo would see 0.
				_producedScrews = _building.ScrewsFactory.ProducedScrews;
				user.ExternalBuildings.AddScrews(_building.ScrewsFactory.ProducedScrews);
				_building.ScrewsFactory.ProducedScrews = 0;
			}

			if(_building.UserPrizeFactory != null)
			{
				_resultPrize = new UserPrize();
				// A new list is needed because the factory's list is cleared just below, and Undo
				// restores this copy.
				_producedPrizes = new List<UserPrize>(_building.UserPrizeFactory.ProducedPrizes);
				// Folds every produced prize into one fresh UserPrize, with each Merge result
				// becoming the accumulator, so the shop receives a single combined prize.
				_resultPrize = _building.UserPrizeFactory.ProducedPrizes.Aggregate(_resultPrize, (current,prize) => current.Merge(prize));
				_building.UserPrizeFactory.ProducedPrizes.Clear();
				_rewardUndoState = user.Shop.GivePrize(_resultPrize);
			}

			user.ExternalBuildings.UpdateBonusFactory(this._building);

			user.Buying.Update(true,true);
			user.ExternalBuildings.OnChanged.Enqueue();
		}

		protected override void Edit(UserEditGuard user, Input input, Void output)
		{
			base.Edit(user, input, output);

			if (_building.ScrewsFactory != null)
			{
				user.Notifications.ExternalBuildingCollectPrize(new UserPrize { ExternalBuildingScrews = _producedScrews });
			}

			if (_building.UserPrizeFactory != null)
			{
				user.Notifications.ExternalBuildingCollectPrize(_resultPrize);
			}
		}

		protected override bool Undo(UserEditGuard user, Input input)
		{
			if(_building.UserPrizeFactory != null)
			{
				// Skipped when no undo state was recorded, though the prize list is still
				// restored.
				if(_rewardUndoState != null)
					user.Shop.UndoGivePrize(_rewardUndoState, _resultPrize);
				_building.UserPrizeFactory.ProducedPrizes = _producedPrizes;
			}

			if (_building.ScrewsFactory != null)
			{
				user.ExternalBuildings.AddScrews(-_producedScrews);
				_building.ScrewsFactory.ProducedScrews = _producedScrews;
			}

			user.ExternalBuildings.UpdateBonusFactory(this._building);
			user.Buying.Update(true,true);

			user.ExternalBuildings.OnChanged.Enqueue();
			
			return base.Undo(user, input);
		}
	}
}
