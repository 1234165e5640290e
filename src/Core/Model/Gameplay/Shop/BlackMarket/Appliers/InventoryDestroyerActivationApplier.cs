/*
 * Grants a temporary extra inventory destroyer. Apply sets an expiry at the normalized current
 * time plus the item's duration, keeps it in AdditionalInventoryDestroyerState, and adds it to the
 * destroyer expiry list in the construction data. Undo removes that stored value. Each path ends
 * with User.InventoryDestroyers.Update so the destroyer state is recomputed from the list. Count
 * plays no part.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class InventoryDestroyerActivationApplier : ItemApplier
    {
        public InventoryDestroyerActivationApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.InventoryItemDestroyerData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            var until = User.Normalization.Time.Add(item.InventoryItemDestroyerData.Duration);
            state.AdditionalInventoryDestroyerState = new WorkerUndoState(until);

            AddAdditionalInventoryDestroyer(until);
            User.InventoryDestroyers.Update();
        }

        public override void Undo(ItemUndoState state, int count)
        {
            var until = state.AdditionalInventoryDestroyerState.WorkerUntil;
            RemoveInventoryDestroyer(until);
            User.InventoryDestroyers.Update();
        }

        private void AddAdditionalInventoryDestroyer(DateTime until)
        {
            // The list is created lazily because construction data can hold null here until the
            // first destroyer is granted.
            if (GameData.ConstructionData.AdditionalInvenoryDestroyerExpireDateTimes == null)
                GameData.ConstructionData.AdditionalInvenoryDestroyerExpireDateTimes = new List<DateTime>();
            GameData.ConstructionData.AdditionalInvenoryDestroyerExpireDateTimes.Add(until);
        }

        private void RemoveInventoryDestroyer(DateTime until)
        {
            if (GameData.ConstructionData.AdditionalInvenoryDestroyerExpireDateTimes == null)
                return;
            // If the list is null there is nothing to remove; otherwise only the first entry equal
            // to the stored expiry is removed.
            GameData.ConstructionData.AdditionalInvenoryDestroyerExpireDateTimes.Remove(until);
        }
    }
}
