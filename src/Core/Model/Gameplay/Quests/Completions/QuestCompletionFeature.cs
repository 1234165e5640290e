/*
 * Counts purchases toward quest completions that carry a feature and have not passed their
 * deadline, and holds a wizard progress pair. TryComplete hands a callback to the user's quests;
 * each call on a live feature increments CountBought and reports completion once it reaches
 * CountRequired.
 */
using System;
using System.Collections.Generic;
using Json;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Quests.Completions
{
    public class QuestCompletionFeature
    {
        [JsonAttribute("r")] public int CountRequired;
        [JsonAttribute("c")] public int CountBought;
        [JsonAttribute("b")] public DateTime BuyTime;
        [JsonAttribute("d")] public DateTime? Deadline;

        public static void TryComplete(UserEditGuard user)
        {
            user.Quests.TryCompleteQuestCompletions(completion =>
            {
                QuestCompletionFeature feature = completion.ByFeature;
                // A missing Deadline becomes DateTime.MaxValue, so such a feature never expires.
                DateTime deadline = feature?.Deadline != null
                    ? feature.Deadline.GetValueOrDefault()
                    : DateTime.MaxValue;
                // Completions without a feature, or past their UTC deadline, report false and
                // their count is left unchanged.
                if (feature == null || DateTime.UtcNow > deadline)
                    return false;

                // The pre-increment changes the stored count on every accepted call. For example,
                // with 3 required and 2 bought, the count becomes 3 and 3 >= 3 returns true.
                return ++feature.CountBought >= feature.CountRequired;
            });
        }
    }

    public class QuestCompletionWizardProgress
    {
        [JsonAttribute("c")] public int WizardQuestsCompleted;
        [JsonAttribute("t")] public int WizardQuestsTotal;
    }
}
