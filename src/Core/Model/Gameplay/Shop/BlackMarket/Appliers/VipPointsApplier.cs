/*
 * Adds VIP points, equal to the item's points times count, through the VIP model, and keeps the
 * returned state so the addition can be undone.
 */
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class VipPointsApplier : ItemApplier
    {
        public VipPointsApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.VipPointsData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            state.VipState = User.Vip.AddPoints(item.VipPointsData.Points*count);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            // The points are recomputed from state.Item with the given count; for example, 20
            // points with count 3 undoes 60.
            User.Vip.UndoAddPoints(state.VipState, state.Item.VipPointsData.Points*count);
        }
    }
}
