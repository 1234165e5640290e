/*
 * Unslots an active gem by spending a black market removal item, and returns the gem to the Gems
 * list. Validate checks the item type in static data, that the user owns the item, that the gem is
 * active, and that the gem's level is within the item's range. It caches the gem for PreEdit and
 * Undo. PreEdit records the old slot, sets the slot to -1 and consumes the item; Undo restores the
 * slot, both lists and the item.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Gems.Commands
{
	public class RemoveGemCmd : UserEditCmd<RemoveGemCmd.Input, Void>
	{
		public class Input
		{
			[Json("g")] public long GemId;
			[Json("i")] public int ItemId;
		}

		private int _oldSlotId;
		private SceneObject _gemToRemove;
		private UserBmiData _removedItem;

		public RemoveGemCmd(long gemId, int itemId)
		{
			EventCategory = Assets.Core.Model.Common.Analytics.EventCategory.Gems;

			const string name = "RemoveGem";
			Init(name, new Input { GemId = gemId, ItemId = itemId });
		}

		protected override void Validate(UserReadGuard user, Input input)
		{
			var itemType = StaticData.Current.BlackMarketData.GetType(input.ItemId);
			if (itemType == null || itemType.GemRemovalData == null)
				throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Item type is not correct");

			if (!user.BlackMarket.HasItems(input.ItemId))
				throw new ClientLogicException(ErrorCode.Gem_ItemIsNotFound, "Item is not found");

			_gemToRemove = user.Gem.GetActive(input.GemId);
			if (_gemToRemove == null)
				throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Gem is not found");

			int gemLevel = _gemToRemove.Level;
			// Both bounds are inclusive: with GemLevelFrom 1 and GemLevelTo 5, levels 1 to 5 pass
			// and level 6 is rejected.
			if (gemLevel < itemType.GemRemovalData.GemLevelFrom || gemLevel > itemType.GemRemovalData.GemLevelTo)
				throw new ClientLogicException(ErrorCode.Gem_InappropriateItemForSuchGem, "Can not remove such gem using such item");
		}

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			_oldSlotId = _gemToRemove.GemInfo.SlotId;
			// The existing GemInfo is edited in place, so Undo must write _oldSlotId back into the
			// same object.
			_gemToRemove.GemInfo.SlotId = -1;

			user.Gem.ActiveGems.Remove(_gemToRemove);
			user.Gem.Gems.Add(_gemToRemove);
			_removedItem = user.BlackMarket.RemoveActiveItem(input.ItemId);

			user.Gem.OnChanged.Enqueue();
		}

		protected override bool Undo(UserEditGuard user, Input input)
		{
			_gemToRemove.GemInfo.SlotId = _oldSlotId;

			user.Gem.ActiveGems.Add(_gemToRemove);
			user.Gem.Gems.Remove(_gemToRemove);
			user.BlackMarket.AddItem(_removedItem);

			user.Gem.OnChanged.Enqueue();
			return false;
		}
	}
}
