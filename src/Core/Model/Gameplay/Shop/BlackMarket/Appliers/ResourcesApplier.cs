/*
 * Adds an item's resources, scaled by count, to the user, and subtracts the same scaled amount on
 * undo.
 */
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class ResourcesApplier : ItemApplier
    {
        public ResourcesApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.ResourcesData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            // Scale runs on the result of Clone, not on item.ResourcesData.Resources directly, and
            // Undo reads that data again later.
            var resources = item.ResourcesData.Resources.Clone(); 
            resources.Scale(count);
            User.Resources.Add(resources);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            var resources = state.Item.ResourcesData.Resources.Clone();
            // The amount is rebuilt from state.Item, so Undo needs the count Apply got; for
            // example, 50 money with count 2 adds 100 and later subtracts 100.
            resources.Scale(count);
            User.Resources.Substract(resources);
        }
    }
}
