/*
 * Turns the user's quest states into the item parameters shown on the quests form.
 * GetSortedQuestsList chains one group per quest category in a fixed display order. Each group
 * passes its states through GetQuestsContextList, which drops the recommended quest and stops at a
 * per-group limit. Battle-type temporary quests are kept out of the completed and temporary groups
 * and are returned separately by GetPersonalEventQuests. GetRecommendedQuestParams supplies the
 * recommended quest and its prototype id, which the caller hands back to the list builders.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using static Assets.Core.Model.AppModel;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
    public static class QuestsFilterHelper
    {
        /// <summary>
        /// Matches on prototype id, so callers must pass the prototype id produced by
        /// GetRecommendedQuestParams, not a quest id.
        /// </summary>
        private static bool IsRecommended(QuestState qs, long recommendedQuestId)
        {
            return qs.PrototypeId == recommendedQuestId;
        }

        public static SmartIEnumerable<QuestItemContext.Params> GetSortedQuestsList(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            // The order of these Concat calls is the on-screen order: completed, tutorial,
            // temporary, military, construction, scientific, ability, achievement, then other
            // quests. Concat is deferred, so item parameters are created only when the result is
            // enumerated.
            var list = GetCompletedQuests(user, closeQuestContext, recommendedQuestId)
                .Concat(GetTutorialQuests(user, closeQuestContext, recommendedQuestId))
                .Concat(GetTemporaryQuests(user, closeQuestContext, recommendedQuestId))
                .Concat(GetMilitaryQuests(user, closeQuestContext, recommendedQuestId))
                .Concat(GetConstructionQuests(user, closeQuestContext, recommendedQuestId))
                .Concat(GetScientificQuests(user, closeQuestContext, recommendedQuestId))
                .Concat(GetAbilityQuests(user, closeQuestContext, recommendedQuestId))
                .Concat(GetAchievmentQuests(user, closeQuestContext, recommendedQuestId))
                .Concat(GetVariaQuests(user, closeQuestContext, recommendedQuestId));

            return new SmartIEnumerable<QuestItemContext.Params>(list);
        }

        private static IEnumerable<QuestItemContext.Params> GetCompletedQuests(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            // Temporary battle quests are left out here, by the same rule CheckForCompletedQuests
            // uses.
            var quests = user.Quests.GetCompletedQuests().Where(q => !CheckIsTemporaryBattleQuests(q));

            if (AbTest.IsUserInGroup(Assets.Core.Model.Common.AbTests.AbTestGroupId.ElvesUnityWizard))
            {
                // OrderBy is a stable sort, so wizard prototypes move to the front while the other
                // completed quests keep their relative order.
                quests = quests.OrderBy(q => q != null && Forms.Questinfo.QuestsHelper.NewWizardPrototypeIds.Contains(q.PrototypeId) ? 0 : 1);
            }

            // Completed quests get a cap of 10 items instead of the default 4.
            var itemParam = GetQuestFilterParams(quests, closeQuestContext, recommendedQuestId, 10);
            return MakeItemContexts(user, itemParam);
        }

        private static IEnumerable<QuestItemContext.Params> GetTutorialQuests(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            // The opened prototype -1 state appears only while it is not completed and the user is
            // outside the wizard A/B group. The other tutorial quests are added regardless, with
            // -1 excluded so it cannot appear twice.
            var quests = user.Quests.OpenedStates
                .Where(qs => qs.StateId != QuestStateId.Completed && qs.PrototypeId == -1 && !AbTest.IsUserInGroup(Assets.Core.Model.Common.AbTests.AbTestGroupId.ElvesUnityWizard))
                .Concat(user.Quests.GetTutorialQuests().Where(qs => qs.PrototypeId != -1))
                .ToList();

            return GetQuestsContextList(user, quests, closeQuestContext, recommendedQuestId, 4);
        }

        private static IEnumerable<QuestItemContext.Params> GetAchievmentQuests(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            // The achievement and varia groups call GetQuestsContextList directly with no limit,
            // so every such quest is listed.
            return GetQuestsContextList(user, user.Quests.GetSortedAchievementQuests(), closeQuestContext, recommendedQuestId);
        }

        private static IEnumerable<QuestItemContext.Params> GetVariaQuests(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            return GetQuestsContextList(user, user.Quests.GetVariaQuests().ToList(), closeQuestContext, recommendedQuestId);
        }

        private static IEnumerable<QuestItemContext.Params> GetMilitaryQuests(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            // With story raids on, opened story quests come first; Union drops duplicates, so a
            // quest found in both sources appears once, at its story position.
            var quests = Assets.Core.Model.AppModel.Settings.Features.StoryRaidsEnabled ? user.Quests.GetOpenedStoryQuests().Union(user.Quests.GetSortedMilitaryQuests()) : 
                                                                        user.Quests.GetSortedMilitaryQuests();

            var itemParam = GetQuestFilterParams(quests, closeQuestContext, recommendedQuestId);
            return MakeItemContexts(user, itemParam);
        }

        private static IEnumerable<QuestItemContext.Params> GetScientificQuests(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            var itemParam = GetQuestFilterParams(user.Quests.GetResearchQuests(), closeQuestContext, recommendedQuestId);
            return MakeItemContexts(user, itemParam);
        }

        private static IEnumerable<QuestItemContext.Params> GetAbilityQuests(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            var itemParam = GetQuestFilterParams(user.Quests.GetAbilityQuests(), closeQuestContext, recommendedQuestId);
            return MakeItemContexts(user, itemParam);
        }

        private static IEnumerable<QuestItemContext.Params> GetConstructionQuests(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            var itemParam = GetQuestFilterParams(user.Quests.GetConstructionQuests(), closeQuestContext, recommendedQuestId);
            return MakeItemContexts(user, itemParam);
        }

        private static IEnumerable<QuestItemContext.Params> GetTemporaryQuests(UserReadGuard user, CloseQuestContext closeQuestContext, long recommendedQuestId)
        {
            // Only non-battle temporary quests are listed here; the battle ones belong to
            // GetPersonalEventQuests.
            var quests = user.Quests.GetTemporaryQuests(false).Where(q => !CheckIsBattleQuest(q));

            var itemParam = GetQuestFilterParams(quests, closeQuestContext, recommendedQuestId);
            return MakeItemContexts(user, itemParam);
        }

        public static IEnumerable<QuestState> GetPersonalEventQuests(UserReadGuard user)
        {
            // Battle-type temporary quests plus dynamic mine quests, both fetched with the true
            // flag.
            return user.Quests.GetTemporaryQuests(true).Where(CheckIsBattleQuest).Concat(user.Quests.GetDynamicMineQuests(true));
        }

        public static bool CheckIsTemporaryBattleQuests(QuestState state)
        {
            // A battle quest counts as temporary only when it has a deadline; without one, it
            // stays in the completed list.
            return state.TimeDeadline != null && CheckIsBattleQuest(state);
        }

        private static bool CheckIsBattleQuest(QuestState state)
        {
            if (state == null)
            {
                return false;
            }

            if (state.Completions == null)
            {
                return false;
            }

            // Only the first completion entry is inspected. The quest counts as a battle quest
            // when that entry is by battle, has a raid location, or is a server completion for
            // capturing or collecting from a mine.
            if (state.Completions[0].ByBattle != null || state.Completions[0].RaidLocation != null)
            {
                return true;
            }

            return state.Completions[0].ByServer != null &&      
                   (state.Completions[0].ByServer.Code == QuestCompletionByServerCode.CaptureMine ||
                    state.Completions[0].ByServer.Code == QuestCompletionByServerCode.CollectResourcesFromMine);
        }

        /// <summary>
        /// The int recommended id widens to long, and the default limit of 4 applies.
        /// </summary>
        public static IEnumerable<QuestItemContext.Params> GetTemporaryBattleQuestsContexts(UserReadGuard user, CloseQuestContext closeQuestContext, int recommendedQuestId)
        {
            var quests = GetPersonalEventQuests(user);
            var itemParam = GetQuestFilterParams(quests, closeQuestContext, recommendedQuestId);

            return MakeItemContexts(user, itemParam);
        }

        /// <summary>
        /// A null Limit makes MakeItemContexts fall back to 4.
        /// </summary>
        private struct QuestFilterParams
        {
            public IEnumerable<QuestState> Quests;
            public CloseQuestContext CloseQuestContext;
            public long RecommendedQuestId;
            public int? Limit;
        }

        private static QuestFilterParams GetQuestFilterParams(IEnumerable<QuestState> quests, CloseQuestContext closeQuestContext, long recommendedQuestId, int? limit = null)
        {
            return new QuestFilterParams
            {
                Quests = quests,
                CloseQuestContext = closeQuestContext,
                RecommendedQuestId = recommendedQuestId,
                Limit = limit
            };
        }

        private static QuestItemContext.Params CreateContext(UserReadGuard user, QuestState state, CloseQuestContext closeQuestContext, bool isFirstInGroup, bool isLastInGroup)
        {
            var quest = user.Quests[state.QuestId];

            // IsRecommended is false because the recommended quest is filtered out before this
            // point. The only caller passes false for both group-edge flags.
            return new QuestItemContext.Params
            {
                CloseQuestContext = closeQuestContext,
                QuestStateRef = UserRef.Make(user, state),
                Group = QuestItemHelper.GetQuestGroup(state, quest),
                IsRecommended = false,
                IsFirstInGroup = isFirstInGroup,
                IsLastInGroup = isLastInGroup
            };
        }

        private static IEnumerable<QuestItemContext.Params> MakeItemContexts(UserReadGuard user, 
                                                                             QuestFilterParams itemParam)
        {
            var limit = itemParam.Limit != null ? itemParam.Limit.Value : 4;
            return GetQuestsContextList(user, itemParam.Quests.ToList(), itemParam.CloseQuestContext, itemParam.RecommendedQuestId, limit);
        }

        private static IEnumerable<QuestItemContext.Params> GetQuestsContextList(UserReadGuard user, List<QuestState> questStates, CloseQuestContext closeQuestContext, 
                                                                                 long recommendedQuestId, int? limit = null)
        {
            // The limit counts every state walked, including a skipped recommended one, so the
            // recommended quest uses up a slot. For example, with limit 4 and states A, R
            // (recommended), B, C, D, it yields A, B, C and stops before D. A null limit walks the
            // whole list.
            foreach (var qs in questStates)
            {
                const bool isFirstInGroup = false;
                const bool isLastInGroup = false;
                var isRecommended = IsRecommended(qs, recommendedQuestId);

                if (!isRecommended)
                {
                    yield return CreateContext(user, qs, closeQuestContext, isFirstInGroup, isLastInGroup);
                }

                if (limit != null)
                {
                    limit--;

                    if (limit == 0)
                    {
                        yield break;
                    }
                }
            }
        }

        public static QuestItemContext.Params GetRecommendedQuestParams(UserReadGuard user, out long prototype)
        {
            // Stays -1 when there is no recommended quest; the empty Params returned then carries
            // no state reference.
            prototype = -1;

            var state = user.Quests.GetRecommendedQuest();
            if (state == null)
            {
                return new QuestItemContext.Params();
            }

            prototype = state.PrototypeId;

            return new QuestItemContext.Params
            {
                QuestStateRef = UserRef.Make(user, state),
                Group = QuestItemHelper.QuestGroup.Recommended,
                IsFirstInGroup = true,
                IsLastInGroup = true,
                IsRecommended = true,                
            };
        }

        public static bool CheckForCompletedQuests(UserReadGuard user)
        {
            // True when any completed quest is not a temporary battle quest, matching the filter
            // in GetCompletedQuests.
            return user.Quests.GetCompletedQuests().FirstOrDefault(q => !CheckIsTemporaryBattleQuests(q)) != null;
        }
    }
}
