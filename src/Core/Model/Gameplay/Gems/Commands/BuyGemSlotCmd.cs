/*
 * Spends one slot activator item from the black market inventory to open a gem slot. Validate
 * rejects the command when the bought slot count has reached three, when the slot id is already
 * listed, or when the user has no activator. PreEdit removes the item and adds the slot. Undo
 * reverses both, using the item PreEdit kept.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Gems.Commands
{
    public class BuyGemSlotCmd : UserEditCmd<BuyGemSlotCmd.Input, bool>
    {
        public class Input
        {
            [Json("i")] public int SlotId;
        }

        /// <summary>
        /// The item instance taken by PreEdit; Undo adds this same object back.
        /// </summary>
        private UserBmiData _removedItem;

        public BuyGemSlotCmd(int slotId)
        {
			EventCategory = Assets.Core.Model.Common.Analytics.EventCategory.Gems;

			const string name = "BuyGemSlot";
            Init(name, new Input { SlotId = slotId });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // A null ActiveGemsCount skips this check.
            if (user.Gem.ActiveGemsCount != null && user.Gem.ActiveGemsCount.Value >= 3)
                throw new ClientLogicException(ErrorCode.Gem_AllSlotsAreAlreadyActive, "All slots are already active");

            if (user.Gem.ActivatedSlots != null && user.Gem.ActivatedSlots.Contains(input.SlotId))
                throw new ClientLogicException("This slot already activated");

            if (!user.BlackMarket.HasItems(
                    (int)BlackMarketItemId.SlotActivator))
                throw new ClientLogicException(ErrorCode.Gem_UserDoesNotHaveItemForGemSlotActivation, "User has no item for gem slot activation");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            	_removedItem = user.BlackMarket.RemoveActiveItem((int)BlackMarketItemId.SlotActivator);

				user.Gem.AddSlot(input.SlotId);
				user.Gem.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // A null count stays null rather than being decremented.
            if (user.Gem.ActiveGemsCount != null)
                user.Gem.ActiveGemsCount--;

            // List.Remove drops only the first matching slot id.
            user.Gem.ActivatedSlots.Remove(input.SlotId);
            user.BlackMarket.AddItem(_removedItem);

	        user.Gem.OnChanged.Enqueue();

            return false;
        }

    }
}
