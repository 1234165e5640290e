/*
 * Grants a temporary extra construction worker. Apply sets an expiry at the normalized current
 * time plus the item's duration, stores it in the undo state, and appends it to the expiry list in
 * the construction data. Undo removes that same expiry value from the list. Both then call
 * User.Workers.Update so the worker state reflects the list. Count is not used.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class ConstructionWorkersApplier : ItemApplier
    {
        public ConstructionWorkersApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.ConstructionWorkersData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            var until = User.Normalization.Time.Add(item.ConstructionWorkersData.Duration);
            state.AdditionalWorkerState = new WorkerUndoState(until);

            AddAdditionalConstructionWorker(until);
            User.Workers.Update();
        }

        public override void Undo(ItemUndoState state, int count)
        {
            var until = state.AdditionalWorkerState.WorkerUntil;
            RemoveConstructionWorker(until);
            User.Workers.Update();
        }

        private void AddAdditionalConstructionWorker(DateTime until)
        {
            // The expiry list may still be null before the first worker is added, so it is created
            // here.
            if (GameData.ConstructionData.AdditionalWorkersExpireDateTimes == null)
                GameData.ConstructionData.AdditionalWorkersExpireDateTimes = new List<DateTime>();
            GameData.ConstructionData.AdditionalWorkersExpireDateTimes.Add(until);
        }

        private void RemoveConstructionWorker(DateTime until)
        {
            if (GameData.ConstructionData.AdditionalWorkersExpireDateTimes == null)
                return;
            // List.Remove drops only the first equal DateTime, so if two workers share an expiry,
            // each undo removes just one of them.
            GameData.ConstructionData.AdditionalWorkersExpireDateTimes.Remove(until);
        }
    }
}
