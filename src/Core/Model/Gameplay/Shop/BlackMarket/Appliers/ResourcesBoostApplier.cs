/*
 * Applies mining boost items for titanite, uranium and money. Apply first saves clones of the
 * current mining boosts. It then adds or prolongs a separate boost, with the item's duration, for
 * each resource whose amount is positive. Undo restores the saved list in one step rather than
 * reversing each boost. Undo always marks effects dirty, while Apply does so only when at least
 * one boost was added.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class ResourcesBoostApplier : ItemApplier
    {
        public ResourcesBoostApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.ResourcesBoostData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            var resources = item.ResourcesBoostData.Resources;
            state.BoostState = new BoostUndoState(item);

            // When no mining boosts exist, the saved list stays empty, and Undo restores that
            // empty state.
            if (GameData.ConstructionData.ResourceMiningBoosts != null && GameData.ConstructionData.ResourceMiningBoosts.Count > 0)
            {
                foreach (var boost in GameData.ConstructionData.ResourceMiningBoosts)
                    state.BoostState.MiningBoostsBefore.Add(boost.Clone());
            }

            DateTime? boostFinishTime = null;
            BoostTypeId? boostType = null;

            // The checks run in the order titanite, uranium, money, and each positive one
            // overwrites boostType and boostFinishTime, so the last one wins. For example,
            // titanite 5 and money 10 leave the money type and the money boost's finish time.
            // Amounts are truncated to int.
            if (resources.Titanite > 0)
            {
                boostType = BoostTypeId.ResourcesTitanite;
                boostFinishTime = GameData.ConstructionData.AddOrProlongBoost(User.Normalization.Time, boostType.Value, (int)resources.Titanite,
                    TimeSpan.FromSeconds(item.ResourcesBoostData.DurationSeconds));
            }

            if (resources.Uranium > 0)
            {
                boostType = BoostTypeId.ResourcesUranium;
                boostFinishTime = GameData.ConstructionData.AddOrProlongBoost(User.Normalization.Time, boostType.Value, (int)resources.Uranium,
                    TimeSpan.FromSeconds(item.ResourcesBoostData.DurationSeconds));
            }

            if (resources.Money > 0)
            {
                boostType = BoostTypeId.ResourcesMoney;
                boostFinishTime = GameData.ConstructionData.AddOrProlongBoost(User.Normalization.Time, boostType.Value, (int)resources.Money,
                    TimeSpan.FromSeconds(item.ResourcesBoostData.DurationSeconds));
            }

            // A non-null boostType means boostFinishTime was set in the same branch. Only one
            // expiry notification is scheduled, for the type chosen above.
            if (boostType != null)
            {
                AppModel.LocalNotifications.ScheduleResourceBoostExpiration((int)boostType.Value, boostFinishTime.Value);

                User.Effect.MarkAsDirtyAdditionalEffects();
            }
        }

        public override void Undo(ItemUndoState state, int count)
        {
            GameData.ConstructionData.UpdateResourceMiningBoosts(state.BoostState.MiningBoostsBefore);

            User.Effect.MarkAsDirtyAdditionalEffects();
        }
    }
}
