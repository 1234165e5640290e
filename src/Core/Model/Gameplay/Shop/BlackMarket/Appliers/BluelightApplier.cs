/*
 * Applies items that carry BluelightBonusData by granting their prize through the user's shop, and
 * reverses that grant on undo.
 */
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class BluelightApplier : ItemApplier
    {
        public BluelightApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.BluelightBonusData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            // The value GivePrize returns is kept in the undo state, because Undo passes it back
            // to UndoGivePrize together with the same prize.
            state.RewardState = User.Shop.GivePrize(item.BluelightBonusData.Prize);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            // The prize is read from the item recorded in the state, so state.Item must still
            // carry BluelightBonusData.
            User.Shop.UndoGivePrize(state.RewardState, state.Item.BluelightBonusData.Prize);
        }
    }
}
