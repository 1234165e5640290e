/*
 * Adds an item's construction points, multiplied by count, to the user's construction blocks
 * unless the total would pass the static maximum. A private set records each state that was
 * actually credited, so Undo debits only those, and the same applier instance must handle both
 * calls.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class ConstructionPointsApplier : ItemApplier
    {
        private readonly HashSet<ItemUndoState> _appliedStates = new HashSet<ItemUndoState>();

        public ConstructionPointsApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.ConstructionPointsData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            int points = item.ConstructionPointsData.ConstructionPoints * count;
            // For example, 10 points times count 3 is 30; with 75 blocks already held and a
            // maximum of 100, 105 exceeds the cap, so nothing is added and the state is not
            // recorded.
            if (points + User.Invitation.ConstructionBlocks > StaticData.Current.MaxConstructionBlocks)
            {
                return;
            }

            User.Invitation.ConstructionBlocks += points;
            _appliedStates.Add(state);
            User.BlackMarket.ItemsChanged.Enqueue();
        }

        public override void Undo(ItemUndoState state, int count)
        {
            int points = state.Item.ConstructionPointsData.ConstructionPoints * count;
            // Remove runs first, so a recorded state is dropped even when the block count is now
            // over the maximum and nothing is subtracted.
            if (_appliedStates.Remove(state) && User.Invitation.ConstructionBlocks <= StaticData.Current.MaxConstructionBlocks)
            {
                User.Invitation.ConstructionBlocks -= points;
            }
        }
    }
}
