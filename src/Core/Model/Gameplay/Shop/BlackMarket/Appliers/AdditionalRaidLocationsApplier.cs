/*
 * Applies black-market items that carry RaidLocationsBonusData by adding one to today's bonus
 * refresh count in the raid data, and undoes that by taking one away.
 */
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class AdditionalRaidLocationsApplier : ItemApplier
    {
        public AdditionalRaidLocationsApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.RaidLocationsBonusData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            // This adds exactly one whatever count is, and Undo likewise takes back exactly one.
            GameData.RaidData.TodayBonusRefreshesCount++;
        }

        public override void Undo(ItemUndoState state, int count)
        {
            GameData.RaidData.TodayBonusRefreshesCount--;
        }
    }
}
