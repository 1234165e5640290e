/*
 * Lists every first-deposit quest state as a pack, with available ones ahead of unavailable ones.
 * The form closes when there is no state and no active attack-defense offer. Each pack's callback
 * marks this context dirty.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Forms.AgressivePacks
{
    public class MilitaryAggressivePacksFormContext :  AggressivePacksFormContext
    {
        protected override void Refresh(UserReadGuard user)
        {
            CheckEmptyState();

            var states = user.Quests.GetFirstDepositStates();
            var hasEmptyAttackDefenseOffer = AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user);
            // With no states but an active offer, the form stays open and the list below is set
            // empty.
            if (states.Count == 0 && !hasEmptyAttackDefenseOffer)
            {
                Close();
                return;
            }

            var availableParameters = new List<AggressivePackContext.Params>();
            var unavailableParameters = new List<AggressivePackContext.Params>();

            for (var i = 0; i < states.Count; i++)
            {
                var state = states[i];

                // ColorIndex starts at 1, so the first state gets 1 and the third gets 3.
                var availabilityParameters = new AggressivePackContext.Params
                                             {
                                                 State = UserRef.Make(user, state),
                                                 SwitchTrophyItemValues = false,
                                                 Callback = MarkAsDirty,
                                                 ColorIndex = i + 1
                                             };

                if (IsAvailable(user, state))
                {
                    availableParameters.Add(availabilityParameters);
                    // Each available state clears CurrentState.
                    CurrentState.Clear();
                    continue;
                }

                unavailableParameters.Add(availabilityParameters);
            }

            // Union keeps the available entries first and drops any entry that compares equal to
            // an earlier one.
            var result = availableParameters.Union(unavailableParameters);

            Items.GetSetter(result).Set<MilitaryAggressivePackContext>();
        }
    }
}
