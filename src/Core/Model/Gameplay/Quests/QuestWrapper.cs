/*
 * Changes the user's quest data on top of the read-only base: it merges quest definitions, drops
 * opened states that need Facebook when Facebook is unavailable, caches derived states and daily
 * counters, and issues server commands that refresh daily quests or try to complete quests. Filter
 * runs at construction. CacheStates rebuilds the cached lists, single states and counters from
 * OpenedStates, and Refresh's helpers read those cached values, so Refresh acts on whatever the
 * last CacheStates call saw. AddReward and RemoveReward apply and undo the same prize, with
 * RewardUndoState carrying what cannot be recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Vip;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class QuestWrapper : QuestWrapperReadOnly
    {
        public QuestWrapper(User user, UserWrapper wrapper)
            : base(user, wrapper)
        {
            // Filtering here keeps Facebook-only states out of every later pass over
            // OpenedStateById.
            Filter();
        }

        /// <summary>
        /// Each quest is replaced or added by Id. Definitions absent from the list stay in Quests,
        /// and a null list changes nothing.
        /// </summary>
        public void Update(IList<Quest> quests)
        {
            if (quests == null)
                return;
            
            foreach (Quest quest in quests)
                Quests[quest.Id] = quest;
        }

        public void CacheStates()
        {
            // Every cached value is reset first, so states closed since the last call do not
            // linger in the lists, the single-state slots or the counters.
            ClientStates.Clear();
            StatesWithDeadline.Clear();
            User.GlobalEvents.ClearCache();
            BraredexIdState = null;
            FacebookIdState = null;
            EnterWebVersionState = null;
            BindAccountState = null;
            RaidStoryState = null;
            DailyQuestAllianceCount = 0;
            DailyQuestVipCount = 0;
            DailyQuestCount = 0;

            // The daily counters are exclusive: a state is tested as alliance first, then VIP,
            // then plain daily, so it is counted once even if it matches several.
            foreach (QuestState state in OpenedStates)
            {
                Quest quest = this[state.QuestId];
                
                if(IsDailyAllianceState(state))
                    ++DailyQuestAllianceCount;
                else if (IsDailyVipState(state))
                    ++DailyQuestVipCount;
                else if(IsDailyState(state))
                    ++DailyQuestCount;
                
                // A state goes into ClientStates when at least one of its completions carries
                // ByClient data.
                if (state.Completions?.FirstOrDefault(c => c.ByClient != null) != null)
                    ClientStates.Add(state);
                if (state.TimeDeadline != null)
                    StatesWithDeadline.Add(state);
                // For each of the single-state slots below, the last matching state in enumeration
                // order wins.
                if (state.PrototypeId == FluentQuestId.CreateBraredexId)
                    BraredexIdState = state;
                // The Facebook state is cached only while Facebook can be used, so
                // TryCompleteFacebookIdQuest does nothing otherwise.
                if (state.PrototypeId == FluentQuestId.CreateFacebookId && AppModel.Social.Facebook.CanUse)
                    FacebookIdState = state;
                if (state.PrototypeId == FeatureQuestId.EnterWebVersionPrototypeId)
                    EnterWebVersionState = state;
                if(state.PrototypeId == FeatureQuestId.BindAccount)
                    BindAccountState = state;
                // A raid story state is cached only if some completion has both a raid step id and
                // a story id.
                if(quest.CategoryId == QuestCategoryId.RaidStory && state.Completions != null)
                    if (state.Completions.Exists(c => c.RaidLocation?.StepId != null && c.RaidLocation.StoryId != null))
                        RaidStoryState = state;

                User.GlobalEvents.Cache(quest, state);
            }

            // Tournament quests are sorted once, after every state has been passed to the global
            // event cache.
            User.GlobalEvents.SortTournamentQuests();

            // ClosedDailyQuestsCount counts completed states passing IsDailyState, leaving out
            // categories the user cannot use right now: VIP dailies without an active VIP,
            // alliance dailies outside an alliance. Example: no VIP, in an alliance, with
            // completed dailies being one plain, one VIP and one alliance, the count is 2.
            bool vipActive = User.Vip.HasData && User.Vip.ActiveState != null;
            bool inAlliance = User.Alliance.UserInAlliance;
            if (vipActive)
            {
                if (inAlliance)
                    ClosedDailyQuestsCount = OpenedStates.Count(s => IsDailyState(s) && s.StateId == QuestStateId.Completed);
                
                if (!inAlliance)
                    ClosedDailyQuestsCount = OpenedStates.Count(s => IsDailyState(s) && !IsDailyAllianceState(s) 
                                                              && s.StateId == QuestStateId.Completed);
            }
            else
            {
                if(inAlliance)
                    ClosedDailyQuestsCount = OpenedStates.Count(s => IsDailyState(s) && !IsDailyVipState(s) 
                                                                && s.StateId == QuestStateId.Completed);
                
                if (!inAlliance)
                    ClosedDailyQuestsCount = OpenedStates.Count(s => IsDailyState(s) && !IsDailyVipState(s) && !IsDailyAllianceState(s)
                                                                && s.StateId == QuestStateId.Completed);
            }
        }

        /// <summary>
        /// Removes each state that FilterQuest rejects and records its key in RemovedStates, which
        /// is cleared first so it reflects only this pass. The keys are copied to a list because
        /// the loop removes entries from the collection it would otherwise be enumerating.
        /// </summary>
        public void Filter()
        {
            if (QuestData.OpenedStateById == null)
                return;

            RemovedStates.Clear();
            foreach (int key in QuestData.OpenedStateById.Keys.ToList())
            {
                QuestState state = QuestData.OpenedStateById[key];
                if (!FilterQuest(state))
                    continue;
                
                QuestData.OpenedStateById.Remove(state.QuestId);
                RemovedStates.Add(key);
            }
        }

        /// <summary>
        /// Returns true only when Facebook cannot be used and the prototype is one of the four
        /// Facebook-dependent ones; every other state is kept.
        /// </summary>
        private bool FilterQuest(QuestState state)
        {
            if (!AppModel.Social.Facebook.CanUse)
            {
                if (state.PrototypeId == FluentQuestId.CreateFacebookId ||
                    state.PrototypeId == FeatureQuestId.ViralityAchievement ||
                    state.PrototypeId == FeatureQuestId.BindAccount ||
                    state.PrototypeId == FeatureQuestId.FbInviteFriendPrototypeId)
                    return true;
            }
            return false;
        }

        public void AddCompletedWizard(WizardKindId wizard)
        {
            // WizardData is created on first use. The Contains check keeps each wizard in the list
            // at most once.
            UserQuestDataWizard wizardData= QuestData.WizardData ?? (QuestData.WizardData = new UserQuestDataWizard());
            if (!wizardData.CompletedWizards.Contains(wizard))
                wizardData.CompletedWizards.Add(wizard);
        }

        public void RemoveCompletedWizard(WizardKindId wizard)
        {
            // Creates WizardData when it is missing, just as AddCompletedWizard does, before
            // removing the wizard.
            UserQuestDataWizard wizardData = QuestData.WizardData ?? (QuestData.WizardData = new UserQuestDataWizard());
            wizardData.CompletedWizards.Remove((int)wizard);
        }

        public void Refresh()
        {
            // Each step may send a command. The last three read the states cached by CacheStates.
            RefreshDailyQuests();
            RefreshQuestsWithDeadline();
            RefreshDynamicMineQuests();
            TryCompleteBraredexIdQuest();
            TryCompleteFacebookIdQuest();
            TryCompleteBindAccountQuest();
        }

        private void RefreshDailyQuests()
        {
            // Daily quests are not refreshed until the fluent data exists. If
            // DailyQuestsOpenedByQuest is set, fluent quest -200001 must also be completed, and
            // the user must have reached the required level.
            if (QuestData.FluentData == null || QuestData.FluentData.CompletedQuestIds == null)
                return;

            FeatureSettings featureSettings = AppModel.Settings.Features;

            if (featureSettings.DailyQuestsOpenedByQuest &&
                !QuestData.FluentData.CompletedQuestIds.Contains(-200001))
                return;

            if (User.Experience.Level < featureSettings.DailyQuestsRequiredLevel)
                return;

            // With no daily data yet, the refresh is sent at once, skipping the delay and per-day
            // limits.
            if (QuestData.DailyData == null)
            {
                RefreshDaily();
                return;
            }
                
            DateTime serverTime = AppModel.ServerTime.UtcNow;
            // sameDay compares UTC calendar dates. On a new day the delay and count limits are
            // skipped. Example: a 4 hour delay and a last refresh at 09:00 give an expiry of
            // 13:00, so at 12:00 the same day the method returns, and at 13:01 it goes on.
            bool sameDay = serverTime.Date == QuestData.DailyData.LastRefreshTime.Date;
            double delay = StaticData.Current.DailyQuestData.RefreshDelayHours;
            DateTime lastRefreshDelayExpiration = QuestData.DailyData.LastRefreshTime.AddHours(delay);

            if (sameDay && lastRefreshDelayExpiration >= serverTime)
                return;

            int refreshesNumberInDay = StaticData.Current.DailyQuestData.RefreshesNumberPerDay;

            // The per-day cap is reached when RefreshesNumber is at or above
            // RefreshesNumberPerDay.
            if (sameDay && QuestData.DailyData.RefreshesNumber >= refreshesNumberInDay)
                return;

            if (IsClosedDailyLimitReached())
                return;

            // The next-refresh notification is scheduled only if another refresh will remain today
            // after this one. Example: with a cap of 3, RefreshesNumber 1 schedules it (2 < 3),
            // and 2 does not. No notification is scheduled on the first refresh of a new day.
            if (sameDay && QuestData.DailyData.RefreshesNumber + 1 < refreshesNumberInDay)
                AppModel.LocalNotifications.ScheduleDailyQuestsRefresh(serverTime + TimeSpan.FromHours(delay));

            RefreshDaily();
        }

        private void RefreshDaily()
        {
            // DailyQuestsChanged is enqueued only when the command succeeds.
            new RefreshDailyQuestsCmd()
                .IfOk(cmd => DailyQuestsChanged.Enqueue())
                .Execute();
        }

        private void RefreshDynamicMineQuests()
        {
            // Each dynamic mine state must have a first completion with DynamicMine data, because
            // the lookups below read Completions[0].DynamicMine without checks.
            List<QuestState> dynamicMineQuests = GetQuests(QuestCategoryId.DynamicMine).ToList();
            if (dynamicMineQuests.IsNullOrEmpty())
                return;

            // Only the first defend state and the first collect state are considered.
            QuestState defenseQuest = dynamicMineQuests.FirstOrDefault(s => s.Completions[0].DynamicMine.ActionType == DynamicMineQuestActionType.CaptureAndDefend);
            QuestState collectQuest = dynamicMineQuests.FirstOrDefault(s => s.Completions[0].DynamicMine.ActionType == DynamicMineQuestActionType.CaptureAndCollect);
            QuestState activeQuest = null;

            if (defenseQuest != null)
            {
                QuestCompletionDynamicMine completion = defenseQuest.Completions[0].DynamicMine;
                Dictionary<long, DateTime> defendingStartTimeByLocationId = completion.DefendingStartTimeByLocationId;
                if (!defendingStartTimeByLocationId.IsNullOrEmpty())
                {
                    DateTime utcNow = AppModel.ServerTime.UtcNow;
                    // The defend quest is ready when any location has been held for at least
                    // MinutesToDefend minutes. Example: with 30 minutes required and defending
                    // started at 10:00, it is ready at 10:31 (31 ≥ 30). A null MinutesToDefend
                    // never counts as ready.
                    if (defendingStartTimeByLocationId.Any(kvp => completion.MinutesToDefend != null && (utcNow - kvp.Value).TotalMinutes >= completion.MinutesToDefend))
                        activeQuest = defenseQuest;
                }
            }

            // The collect check runs second, so when both quests are ready the collect quest is
            // chosen. At most one completion command is sent per call.
            if (collectQuest != null)
            {
                QuestCompletionDynamicMine completion = collectQuest.Completions[0].DynamicMine;
                if (completion.ResourcesCollected != null && completion.ResourcesToCollect != null &&
                    completion.ResourcesCollected >= completion.ResourcesToCollect)
                    activeQuest = collectQuest;
            }

            if (activeQuest != null)
                new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditGuard.Current, activeQuest)).Execute();
        }

        private void RefreshQuestsWithDeadline()
        {
            if (StatesWithDeadline.Count == 0)
                return;

            foreach (QuestState state in StatesWithDeadline)
            {
                // Deadlines are compared with User.Normalization.Time. The loop stops after the
                // first expired, unfinished state, so one command is sent per call and the rest
                // wait for later calls.
                if (state.TimeDeadline != null && state.TimeDeadline < User.Normalization.Time && state.StateId != QuestStateId.Completed)
                {
                    new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditGuard.Current, state)).Execute();
                    break;
                }
            }
        }

        private void TryCompleteBraredexIdQuest()
        {
            // The Braredex quest completes only for an approved social user, and only while its
            // cached state exists and is not completed.
            if (AppModel.Settings.SocialUser == null ||
                AppModel.Settings.SocialUser.Data == null ||
                !AppModel.Settings.SocialUser.Data.IsApproved)
                return;

            if (BraredexIdState == null || BraredexIdState.StateId == QuestStateId.Completed)
                return;

            new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditGuard.Current, BraredexIdState), QuestCompletionByClientCode.CreateGlobalId).Execute();
        }

        private void TryCompleteFacebookIdQuest()
        {
            if (AppModel.Settings.SocialUser == null || AppModel.Settings.SocialUser.Data == null)
                return;
            if (string.IsNullOrEmpty(AppModel.Settings.SocialUser.Data.FacebookId))
                return;
            if (FacebookIdState == null || FacebookIdState.StateId == QuestStateId.Completed)
                return;
            
            new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditGuard.Current, FacebookIdState), QuestCompletionByClientCode.CreateFacebookId).Execute();
        }

        private void TryCompleteBindAccountQuest()
        {
            if(AppModel.Settings.SocialUser == null || AppModel.Settings.SocialUser.Data == null)
                return;
            // The bind-account quest needs either a Facebook id, or a nonzero Braredex global id
            // that is approved.
            if(string.IsNullOrEmpty(AppModel.Settings.SocialUser.Data.FacebookId) &&
                (AppModel.Settings.SocialUser.Data.BraredexGlobalId == 0 || !AppModel.Settings.SocialUser.Data.IsApproved))
                return;
            if (BindAccountState == null || BindAccountState.StateId == QuestStateId.Completed)
                return;
            
            new TryCompleteQuestWithCounterCmd(new UserRef<QuestState>(UserEditGuard.Current, BindAccountState), QuestCompletionByClientCode.BindAccountExternalId).Execute();
        }

        /// <summary>
        /// AddState and RemoveState key the state by QuestId and enqueue StatesChanged. They do not
        /// rebuild the cached lists; CacheStates does that.
        /// </summary>
        public void AddState(QuestState state)
        {
            QuestData.OpenedStateById.Add(state.QuestId, state);
            StatesChanged.Enqueue();
        }

        public void RemoveState(QuestState state)
        {
            QuestData.OpenedStateById.Remove(state.QuestId);
            StatesChanged.Enqueue();
        }

        /// <summary>
        /// The prize comes from GetBonuses with the chosen selectable bonuses, and a null prize
        /// yields an empty undo state. Experience is added with !IsDailyState(state) as its flag,
        /// and the returned level-up state is kept for undo. Black market items are added one at a
        /// time, count times per item id, and each created instance is recorded so RemoveReward can
        /// remove exactly those.
        /// </summary>
        public RewardUndoState AddReward(Quest quest, QuestState state, List<int> selectableBonusesIds)
        {
            RewardUndoState rewardState = new RewardUndoState();
            UserPrize prize = GetBonuses(quest, state, selectableBonusesIds);

            if (prize == null)
                return rewardState;

            if (prize.Resources != null)
                User.Resources.Add(prize.Resources);

            if (prize.Troops != null)
                User.Troops.AddTroops(prize.Troops, AppModel.Settings.Features.HideTroopsToBunker);

            if (prize.Experience > 0)
                rewardState.LevelUpState = User.Experience.AddPoints(prize.Experience, !IsDailyState(state));

            if (prize.SkillPoints > 0)
            {
                User.Skills.Points += prize.SkillPoints;
            }

            if (prize.DrawingParts != null && prize.DrawingParts.Count > 0)
            {
                foreach (DrawingPart part in prize.DrawingParts)
                    User.Drawings.AddDrawingPart(part);
            }

            if (prize.BlackMarketItems != null && prize.BlackMarketItems.Count > 0)
            {
                foreach (KeyValuePair<int, int> blackMarketItem in prize.BlackMarketItems)
                {
                    for (int i = 0; i < blackMarketItem.Value; i++)
                    {
                        UserBmiData data = User.BlackMarket.AddItem(blackMarketItem.Key);
                        rewardState.AddedItems.Add(data);
                    }
                }
            }

            return rewardState;
        }

        /// <summary>
        /// The prize is recomputed from the same arguments, so they must match those given to
        /// AddReward, or different amounts are taken away. Experience is undone through the saved
        /// level-up state, and black market items come from rewardState.AddedItems, not from the
        /// recomputed prize.
        /// </summary>
        public void RemoveReward(RewardUndoState rewardState, Quests.Data.Quest quest, QuestState state, List<int> selectableBonusesIds)
        {
            UserPrize prize = GetBonuses(quest, state, selectableBonusesIds);

            if (prize == null)
                return;

            if (prize.Resources != null)
                User.Resources.Substract(prize.Resources);

            if (prize.Troops != null)
                User.Troops.RemoveTroops(prize.Troops, AppModel.Settings.Features.HideTroopsToBunker);

            if (prize.Experience > 0)
                User.Experience.RemovePoints(rewardState.LevelUpState, prize.Experience);

            if (prize.SkillPoints > 0)
                User.Skills.Points -= prize.SkillPoints;

            if (prize.DrawingParts != null && prize.DrawingParts.Count > 0)
            {
                foreach (DrawingPart part in prize.DrawingParts)
                    User.Drawings.RemoveDrawingPart(part);
            }

            if (prize.BlackMarketItems != null && prize.BlackMarketItems.Count > 0)
            {
                foreach (UserBmiData data in rewardState.AddedItems)
                    User.BlackMarket.RemoveActiveItem(data);
            }
        }

        /// <summary>
        /// Nothing happens while background game commands are not allowed. Only in-progress states
        /// with completions, whose deadline is unset or still ahead in server time, are scanned.
        /// </summary>
        public void TryCompleteQuestCompletions(Func<QuestCompletion, bool> tryComplete)
        {
            if (QuestData == null || QuestData.OpenedStateById == null)
                return;

            if (!AppModel.BackgroundGameCmdAllowed)
                return;
            
            foreach (QuestState state in QuestData.OpenedStateById.Values.Where(q =>
                q.Completions != null
                && q.StateId == QuestStateId.InProgress
                && (q.TimeDeadline == null 
                    || AppModel.ServerTime.UtcNow < q.TimeDeadline.Value)))
            {
                foreach (QuestCompletion completion in state.Completions.Where(c => c.StateId == QuestCompletionStateId.InProgress))
                {
                    // The first in-progress completion the predicate accepts sends
                    // TryCompleteQuestCmd, with the ByClient code and parameter or with None and
                    // 0. The method then returns, so at most one command is sent per call.
                    if (tryComplete.Invoke(completion))
                    {
                        TryCompleteQuestCmd cmd = completion.ByClient != null
                            ? new TryCompleteQuestCmd(completion.ByClient.Code, completion.ByClient.Param) 
                            : new TryCompleteQuestCmd(QuestCompletionByClientCode.None, 0);
                        cmd.Execute();
                        return;
                    }
                }
            }
        }
    }
}
