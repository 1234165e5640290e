/*
 * Holds one user's progress on one quest and merges a newer copy of it into the live object.
 * Update copies every serialized field from the other instance except QuestId, PrototypeId and
 * ColorIndex. Around that copy it raises side effects: a tournament-coefficient notification,
 * which is checked first while this object still holds the old values. When the state changes to
 * Completed it also sends a completion notice and tutorial analytics. Every state change finally
 * enqueues this object on the quests state-changed queue. CalcHash folds most serialized fields
 * into one int.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public class QuestState : IUpdatable<QuestState>
    {
        [JsonAttribute("l")]
        public int QuestId;
        
        [JsonAttribute("i")]
        public int PrototypeId;
        
        [JsonAttribute("s")]
        public QuestStateId StateId;

        [JsonAttribute("a")]
        public DateTime TimeOpened;

        [JsonAttribute("z")]
        public DateTime? TimeWindowOpened;

        [JsonAttribute("t")]
        public DateTime? TimeStarted;

        [JsonAttribute("d")]
        public DateTime? TimeDeadline;
        
        [JsonAttribute("c")]
        public List<QuestCompletion> Completions;

        [JsonAttribute("di")]
        public List<QuestDepositDiscount> DiscountItems;
        
        [JsonAttribute("b")]
        public UserPrize Bonuses;

        [JsonAttribute("ab")]
        public UserPrize AllianceBonuses;

        [JsonAttribute("sb")]
        public List<SelectableBonusSlot> SelectableBonuses;
       
        [JsonAttribute("w")]
        public bool IsWindowOpened;

        [JsonAttribute("ci")]
        public int ColorIndex;

        [JsonAttribute("m")]
        public DateTime? HideUntil;

        /// <summary>
        /// Not serialized and not touched by Update or CalcHash, so it keeps its local value across
        /// merges.
        /// </summary>
        [JsonSkip]
        public DateTime? LastStartedTime;

        /// <summary>
        /// Also local only: Update and CalcHash ignore it.
        /// </summary>
        [JsonSkip]
        public int Attempts;

        /// <summary>
        /// TimeDeadline moved earlier by the AggressivePacks.AdditionalPaymentMinutes setting, or
        /// null when there is no deadline; e.g. a deadline 60 minutes away with a setting of 15
        /// gives one 45 minutes away.
        /// </summary>
        [JsonSkip]
        public DateTime? FirstDepositDeadline
        {
            get
            {
                return TimeDeadline.HasValue
                    ? TimeDeadline - TimeSpan.FromMinutes(AppModel.Settings.Features.AggressivePacks.AdditionalPaymentMinutes)
                    : null;
            }
        }

        public void Update(UserEditGuard user, QuestState other)
        {
            // Must run before the fields are copied, since it compares the coefficient computed
            // from this old state with the one from other.
            if (IsTournamentBonusCoeffChanged(user, this, other))
            {
                user.Notifications.TournamentBonusCoeffChanged(this);
            }

            // StateId is taken from other here, and the flag kept in isStateChanged gates
            // everything after the field copy; an unchanged state gets no notifications and no
            // queue entry.
            var isStateChanged = UpdatableUtils.Update(ref StateId, other.StateId);
            TimeOpened = other.TimeOpened;
            TimeWindowOpened = other.TimeWindowOpened;
            TimeStarted = other.TimeStarted;
            TimeDeadline = other.TimeDeadline;
            Bonuses = other.Bonuses;
            AllianceBonuses = other.AllianceBonuses;
            IsWindowOpened = other.IsWindowOpened;
            Completions = other.Completions;
            DiscountItems = other.DiscountItems;
            SelectableBonuses = other.SelectableBonuses;
            HideUntil = other.HideUntil;

            if (!isStateChanged)
                return;

            if (StateId == QuestStateId.Completed)
            {
                // The completion notice is further gated by the quests model's own IsCompleted
                // check on the already updated state.
                if (user.Quests.IsCompleted(this))
                    user.Notifications.QuestCompleted(this);

                // Completing the quest with PrototypeId -1 reports the CompleteTutorial
                // advertising event and logs tutorial completion to Facebook tracking with the
                // user's social id.
                if (PrototypeId == -1)
                {
                    AppModel.MainThread.DispatchOrEnqueue("Advertising report", () =>
                        {
                            AppModel.Advertising.Report(EAdvertisingEvent.CompleteTutorial);
                            AppModel.Social.Facebook.TrackingManager.LogCompleteTutorial(user.RawSocialData.SocialId);
                        });
                }
            }

            // Reached on every state change, completed or not, after all fields hold the new
            // values.
            user.Quests.QuestStateChanged.Enqueue(this);
        }

        /// <summary>
        /// True only when both states yield a coefficient and the two differ after scaling by 1000
        /// and rounding; a null on either side reports nothing. E.g. 1.2344 and 1.2346 give 1234
        /// and 1235 and differ, while 1.2341 and 1.2344 both give 1234 and count as unchanged.
        /// </summary>
        private bool IsTournamentBonusCoeffChanged(UserReadGuard user, QuestState questState, QuestState otherQuestState)
        {
            var bonusCoeff = user.GlobalEvents.GetTournamentPointsToBonusCoeff(questState);
            if (bonusCoeff == null)
                return false;

            var nextBonusCoeff = user.GlobalEvents.GetTournamentPointsToBonusCoeff(otherQuestState);
            if (nextBonusCoeff == null)
                return false;

            return (int) Math.Round((bonusCoeff.Value*1000)) != (int) Math.Round((nextBonusCoeff.Value*1000));
        }
        
        /// <summary>
        /// Multiply-by-397-and-xor chain; a nullable DateTime with no value hashes to 0, as does a
        /// null reference. HideUntil and ColorIndex are not folded in, so changing only those
        /// leaves the hash unchanged.
        /// </summary>
        public int CalcHash()
        {
            var hash = QuestId;
            hash = (hash * 397) ^ PrototypeId;
            hash = (hash * 397) ^ (int)StateId;
            hash = (hash * 397) ^ TimeOpened.GetHashCode();
            hash = (hash * 397) ^ TimeWindowOpened.GetHashCode();
            hash = (hash * 397) ^ TimeStarted.GetHashCode();
            hash = (hash * 397) ^ TimeDeadline.GetHashCode();
            hash = (hash * 397) ^ (Bonuses == null ? 0 : Bonuses.GetHashCode());
            hash = (hash * 397) ^ (AllianceBonuses == null ? 0 : AllianceBonuses.GetHashCode());
            hash = (hash * 397) ^ IsWindowOpened.GetHashCode();
            hash = (hash * 397) ^ (Completions == null ? 0 : UpdatableUtils.CalcHash(Completions, null));
            hash = (hash * 397) ^ (DiscountItems == null ? 0 : UpdatableUtils.CalcHash(DiscountItems, null));
            hash = (hash * 397) ^ (SelectableBonuses == null ? 0 : UpdatableUtils.CalcHash(SelectableBonuses, null));
            return hash;
        }
    }
}
