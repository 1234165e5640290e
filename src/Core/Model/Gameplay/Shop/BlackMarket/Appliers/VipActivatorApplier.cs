/*
 * Activates or prolongs a VIP state item, then refreshes units' next-available dates from the
 * resulting VIP state. Apply only logs a warning when the VIP level is 0 or the user's level is
 * below the configured requirement. Undo repeats those checks without logging, then reverses both
 * steps.
 */
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class VipActivatorApplier : ItemApplier
    {
        public VipActivatorApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.VipActivatorData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            var vipLevel = User.Vip.VipLevel;
            if (vipLevel == 0)
            {
                Log.Warn("Cannot activate item.");
                return;
            }

            var userLevel = User.Experience.Level;
            if (userLevel < AppModel.Settings.Features.Vip.RequiredUserLevel)
            {
                Log.Warn("Cannot activate item.");
                return;
            }

            // The returned VIP state drives the unit refresh and is the value Undo later passes to
            // both undo calls.
            state.VipState = User.Vip.ActivateOrProlongVipStateItem(item);
            User.Units.RefreshNextAvailableDateByVip(state.VipState);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            // These checks read the VIP and user levels as they are at undo time, not as they were
            // when Apply ran.
            var vipLevel = User.Vip.VipLevel;
            if (vipLevel == 0)
            {
                return;
            }

            var userLevel = User.Experience.Level; 
            if (userLevel < AppModel.Settings.Features.Vip.RequiredUserLevel)
            {
                return;
            }

            User.Vip.UndoActivateOrProlongVipStateItem(state.VipState, state.Item);
            User.Units.UndoRefreshNextAvailableDateByVip(state.VipState);
        }
    }
}
