/*
 * Undo snapshot for a black market item: the item itself plus optional prior states for boost,
 * VIP, reward and three worker kinds. Each of these states stays null unless it is assigned after
 * construction.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Vip;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket
{
    public class ItemUndoState
    {
        public ItemUndoState(BlackMarketItem item)
        {
            Item = item;
        }

        public BlackMarketItem Item { get; private set; }

        public BoostUndoState BoostState { get; set; }

        public VipUndoState VipState { get; set; }

        public RewardUndoState RewardState { get; set; }

        public WorkerUndoState AdditionalWorkerState { get; set; }

        public WorkerUndoState AdditionalResearcherState { get; set; }

        public WorkerUndoState AdditionalInventoryDestroyerState { get; set; }
    }
}
