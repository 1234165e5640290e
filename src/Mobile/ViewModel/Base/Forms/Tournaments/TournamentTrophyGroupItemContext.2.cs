/*
 * Turns a tournament reward's optional items into a list of trophy item contexts and tracks which
 * bonus id is chosen. Set checks the data and the user's quest, then GetTrophiesGroupsList builds
 * one Params per item and SetTrophyGroups loads them into SelectableTrophyGroups. Each item then
 * gets select and highlight callbacks. A select callback stores BonusId, and a highlight callback
 * unselects every item.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentTrophyGroupItemContext : SimpleContext, ISettableContext2<TournamentTrophyGroupItemParams>
    {
        public readonly ContextList<TournamentTrophyItemContext> SelectableTrophyGroups = new ContextList<TournamentTrophyItemContext>();

        public int? BonusId { get; private set; }

        public void Set(UserReadGuard user, TournamentTrophyGroupItemParams data)
        {
            // Leaves the list and BonusId untouched when there is no data, no tournament on the
            // first completion, or no quest for this id on the user.
            if (data == null || !IsQuestAvailable(data.TournamentState) || user.Quests[data.TournamentState.QuestId] == null)
                return;

            IEnumerable<TournamentTrophyItemContext.Params> throphyGoupParams = GetTrophiesGroupsList(data);
            SetTrophyGroups(user, throphyGoupParams);

            foreach(TournamentTrophyItemContext trophyGroupItem in SelectableTrophyGroups)
            {
                trophyGroupItem.AddOnSelectBonusHandler(OnSelectBonusGroup);
                trophyGroupItem.AddOnHighlightHandler(OnHighlightBonusGroup);
            }

            // With exactly one group it is the only choice, so its bonus is preset. Otherwise
            // BonusId stays null until OnSelectBonusGroup runs.
            BonusId = SelectableTrophyGroups.Count == 1 ? (int?)SelectableTrophyGroups.List[0].BonusId : null;
        }

        static private bool IsQuestAvailable(QuestState state)
        {
            // Only the first completion is read, so Completions must hold at least one entry.
            return state != null && state.Completions != null && state.Completions[0].Tournament != null;
        }

        static private IEnumerable<TournamentTrophyItemContext.Params> GetTrophiesGroupsList(TournamentTrophyGroupItemParams data)
        {
            if (data == null)
                return null;

            // Once the quest is completed, items that CheckRewardExistance rejects for
            // CollectedPoints are skipped.
            bool isEarnedTrophy = data.TournamentState.StateId == QuestStateId.Completed;
            List<TournamentTrophyItemContext.Params> rewardContainersItems = new List<TournamentTrophyItemContext.Params>();
            for (int j = data.Reward.OptionalItems.Count, i = 0; i < j; i++)
            {
                TournamentReward.Item item = data.Reward.OptionalItems[i];
                // A single item is not optional and starts selected. With several items, all are
                // optional and none start selected.
                bool isOptionalTrophy = j != 1;
                if (isEarnedTrophy && !TournamentRewardHelper.CheckRewardExistance(item, data.CollectedPoints))
                    continue;

                TournamentTrophyItemContext.Params rewardContainerItem = new TournamentTrophyItemContext.Params
                {
                    TournamentRewardItem = item,
                    CollectedPoints = data.CollectedPoints,
                    IsOptionalTrophy = isOptionalTrophy,
                    IsEarnedTrophy = isEarnedTrophy,
                    BonusScaleCoef = data.BonusScaleCoef,
                    IsSelected = j == 1,
                    IsFirstInOptionalGroup = j > 1 && i < j - 1,
                };

                rewardContainersItems.Add(rewardContainerItem);
            }
            return rewardContainersItems;
        }

        protected virtual void SetTrophyGroups(UserReadGuard user, IEnumerable<TournamentTrophyItemContext.Params> throphyGoupParams)
        {
            SelectableTrophyGroups.Set(user, throphyGoupParams);
        }

        private void OnSelectBonusGroup(int id)
        {
            BonusId = id;
        }

        private void OnHighlightBonusGroup()
        {
            // Highlighting any item unselects all items, including that one. BonusId keeps its
            // last value.
            if (SelectableTrophyGroups == null)
                return;
            foreach (TournamentTrophyItemContext trophyItem in SelectableTrophyGroups)
            {
                trophyItem.UnSelect();
            }
        }
    }
}
