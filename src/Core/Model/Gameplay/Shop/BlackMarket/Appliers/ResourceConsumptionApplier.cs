/*
 * Applies resource-consumption boost items. Apply saves clones of the current consumption boosts
 * in the undo state. Only when the item's money amount is positive does it add or prolong a money
 * consumption boost and schedule a local notification at the boost's finish time. Undo restores
 * the saved list as a whole instead of subtracting, and both paths mark the additional effects
 * dirty so they are recomputed.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class ResourceConsumptionApplier : ItemApplier
    {
        public ResourceConsumptionApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.ResourceConsumptionData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            var consumptionData = item.ResourceConsumptionData;
            state.BoostState = new BoostUndoState(item);

            if (GameData.ConstructionData.ResourceConsumptionBonusBoosts != null &&
                GameData.ConstructionData.ResourceConsumptionBonusBoosts.Count > 0)
            {
                // The snapshot is built from clones rather than from the live boost objects. When
                // no boosts exist, it stays empty, and Undo restores that empty list.
                foreach (var boost in GameData.ConstructionData.ResourceConsumptionBonusBoosts)
                    state.BoostState.ConsumptionBoostsBefore.Add(boost.Clone());
            }

            if (consumptionData.Resources.Money > .0)
            {
                // The money amount is cast to int, so a fractional value is truncated; for
                // example, 12.9 becomes 12.
                var boostFinishTime = GameData.ConstructionData.AddOrProlongBoost(User.Normalization.Time, BoostTypeId.ResourcesConsumptionMoney,
                    (int)consumptionData.Resources.Money,
                    TimeSpan.FromSeconds(consumptionData.DurationSeconds));

                AppModel.LocalNotifications.ScheduleResourceConsumptionBoostExpiration(9, boostFinishTime);
            }

            User.Effect.MarkAsDirtyAdditionalEffects();
        }

        public override void Undo(ItemUndoState state, int count)
        {
            GameData.ConstructionData.UpdateResourceConsumptionBoosts(state.BoostState.ConsumptionBoostsBefore);

            User.Effect.MarkAsDirtyAdditionalEffects();
        }
    }
}
