/*
 * Grants a bonus-pack prize found in static black-market data by the item's Id and scaled by
 * count, and reverses it with the same lookup. If the Id is missing, Apply logs a warning and
 * leaves RewardState unset, and Undo logs and changes nothing.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class StaticBonusPackApplier : ItemApplier
    {
        public StaticBonusPackApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.StaticBonusPackData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            Common.UserPrize prize;
            if (!StaticData.Current.BlackMarketData.StaticBonusPacks.TryGetValue(item.Id, out prize))
            {
                Log.Warn("No such bonus pack");
                return;
            }

            // The prize comes from static data, not from the item. Undo scales it again with its
            // own count before calling UndoGivePrize, so both calls need the same count.
            var resultPrize = prize.Scale(count);
            state.RewardState = User.Shop.GivePrize(resultPrize);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            Common.UserPrize prize;
            if (!StaticData.Current.BlackMarketData.StaticBonusPacks.TryGetValue(state.Item.Id, out prize))
            {
                Log.Warn("No such bonus pack");
                return;
            }

            var resultPrize = prize.Scale(count);
            User.Shop.UndoGivePrize(state.RewardState, resultPrize);
        }
    }
}
