/*
 * Starts an item upgrade paid in dust. It adds two things to the shared construction command: a
 * one-at-a-time rule and the dust charge, which Undo refunds.
 */
using Assets.Core.Model.Common.Errors;

namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Upgrades an inventory item for dust; one item is upgraded at a time.
    /// </summary>
    public class UpgradeInventoryItemCmd : BaseInventoryItemConstructionCmd
    {
        public UpgradeInventoryItemCmd(long itemId)
            : base("Inventory.UpgradeItem", itemId, false)
        {
        }

        protected override void Validate(UserReadGuard user, long itemId)
        {
            // The base checks come first. After them, only one upgrade may run at a time, and the
            // dust must cover the next level's price.
            base.Validate(user, itemId);
            if (user.Inventory.GetUpgradingInventoryItem() != null)
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Another item is being upgraded");
            if (!user.Inventory.IsEnoughDust(NextLevelInfo.DustPrice))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough dust");
        }

        protected override void PreEdit(UserEditGuard user, long itemId)
        {
            // The dust is taken before the base edit. Undo adds the same NextLevelInfo price back
            // before running the base undo.
            user.Inventory.SubtractDust(NextLevelInfo.DustPrice);
            base.PreEdit(user, itemId);
        }

        protected override bool Undo(UserEditGuard user, long itemId)
        {
            user.Inventory.AddDust(NextLevelInfo.DustPrice);
            return base.Undo(user, itemId);
        }
    }
}
