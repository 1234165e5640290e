/*
 * Grants a temporary extra researcher. Apply sets an expiry at the normalized current time plus
 * the item's duration, records it in AdditionalResearcherState, and appends it to the researcher
 * expiry list, which sits in the construction data. Undo removes that recorded expiry. Both then
 * call User.Researchers.Update so the researcher state follows the list. Count is ignored.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers
{
    public class ResearcherActivationApplier : ItemApplier
    {
        public ResearcherActivationApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return item.ResearcherData != null;
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            // The undo state keeps this exact DateTime, because Undo finds the list entry to
            // remove by equality with it.
            var until = User.Normalization.Time.Add(item.ResearcherData.Duration);
            state.AdditionalResearcherState = new WorkerUndoState(until);

            AddAdditionalResearcher(until);
            User.Researchers.Update();
        }

        public override void Undo(ItemUndoState state, int count)
        {
            var until = state.AdditionalResearcherState.WorkerUntil;
            RemoveResearcher(until);
            User.Researchers.Update();
        }

        private void AddAdditionalResearcher(DateTime until)
        {
            if (GameData.ConstructionData.AdditionalResearchersExpireDateTimes == null)
                GameData.ConstructionData.AdditionalResearchersExpireDateTimes = new List<DateTime>();
            GameData.ConstructionData.AdditionalResearchersExpireDateTimes.Add(until);
        }

        private void RemoveResearcher(DateTime until)
        {
            if (GameData.ConstructionData.AdditionalResearchersExpireDateTimes == null)
                return;
            // Only the first entry equal to the stored expiry is removed; if the list is null, the
            // call returns without changes.
            GameData.ConstructionData.AdditionalResearchersExpireDateTimes.Remove(until);
        }
    }
}
