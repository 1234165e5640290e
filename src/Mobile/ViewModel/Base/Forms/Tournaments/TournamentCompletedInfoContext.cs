/*
 * Builds the view state for a finished tournament and turns the player's reward choice into a
 * close-quest command. Set looks up the quest and its tournament completion. SetInfo then fills
 * the personal, alliance and alliance-only trophy lists and the two rating reward contexts.
 * SetOutroInfo works out the outcome state, the texts and the button label from whether any reward
 * entries remain. SetOutroInfo runs again whenever either rating context raises OnLoaded while
 * this context is enabled. OnClick reads the selections and sends CloseQuestCmd, and it relies on
 * QuestStateRef and TournameQuestState being set by an earlier Set.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Sharing;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentCompletedInfoContext : SimpleContext, ISettableContext2<QuestState>
    {
        /// <summary>
        /// Stored by Set only after the quest and its completion are both found; OnClick does
        /// nothing while this reports IsNull.
        /// </summary>
        protected UserRef<QuestState> QuestStateRef;
        /// <summary>
        /// Set to true when the close command starts and back to false when it finishes, so clicks
        /// made in between are ignored.
        /// </summary>
        protected bool CommandInProgress;
        /// <summary>
        /// Outcome computed by SetOutroInfo; OnClick collects selected rewards only when this is
        /// Won.
        /// </summary>
        protected PvpQuestState TournameQuestState;

        protected Quest Quest;
        /// <summary>
        /// True when the alliance bonus scale exists for the current display mode. It decides
        /// whether alliance rewards need Quest.UserRequiredPoints and which outro text is chosen.
        /// </summary>
        private bool _pureAllianceBonusesExistence;

        /// <summary>
        /// Multiplier kept between calls so that SetOutroInfo, which also runs from the OnLoaded
        /// events, can test whether it is above 1.
        /// </summary>
        private double _bonusScaleCoef;

        public readonly ContextList<TournamentTrophyGroupItemContext<TournamentTrophyItemContext>> PersonalRewards = new ContextList<TournamentTrophyGroupItemContext<TournamentTrophyItemContext>>();
        public readonly ContextList<TournamentTrophyGroupItemContext<TournamentTrophyItemContext>> AllianceRewards = new ContextList<TournamentTrophyGroupItemContext<TournamentTrophyItemContext>>();
        /// <summary>
        /// Filled through the ref list of the two GetTournamentTrophyParams calls in SetInfo.
        /// </summary>
        public readonly ContextList<TournamentTrophyGroupItemContext<TournamentTrophyItemContext>> JustAllianceRewards = new ContextList<TournamentTrophyGroupItemContext<TournamentTrophyItemContext>>();

        public readonly TournamentPersonalRatingContext PersonalRatingRewards = new TournamentPersonalRatingContext();
        public readonly TournamentAllianceRatingRewardContext AllianceRatingRewards = new TournamentAllianceRatingRewardContext();

        public readonly BoolProperty PersonalSelectableBonusExistance = new BoolProperty();
        public readonly BoolProperty AllianceSelectableBonusExistance = new BoolProperty();
        public readonly BoolProperty JustAllianceSelectableBonusExistance = new BoolProperty();
        public readonly BoolProperty IsRatingOnlyTournament = new BoolProperty();

        public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty MultipierDescriptionText = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        public readonly IntProperty TournamentStateId = new IntProperty();
        public readonly BoolProperty FacebookSharing = new BoolProperty();
        public readonly BoolProperty HasReward = new BoolProperty();

        public TournamentCompletedInfoContext()
        {
        }

        /// <summary>
        /// Returns silently on a null state, an unknown quest or a missing tournament completion.
        /// In those cases the lists and properties keep whatever an earlier call left in them.
        /// </summary>
        public virtual void Set(UserReadGuard user, QuestState questState)
        {
            if (questState == null)
            {
                return;
            }

            Quest = user.Quests[questState.QuestId];

            if (Quest == null)
            {
                return;
            }

            QuestCompletionTournament tournamentCompletions = user.Quests.GetCompletionByTournament(questState);

            if (tournamentCompletions == null)
            {
                return;
            }

            QuestStateRef = UserRef.Make(user, questState);

            IsRatingOnlyTournament.Set(Quest.IsRatingOnlyTournament);

            SetInfo(user, questState, tournamentCompletions, Quest);
            // Runs after SetInfo so that the outro fields see the reward lists and the multiplier
            // that SetInfo just stored.
            SetOutroInfo(questState, tournamentCompletions);
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();

            // The rating contexts load their rewards separately. Their IsVisible value feeds
            // hasUnselectedRewards, so the outro state is recomputed each time one of them
            // finishes loading.
            PersonalRatingRewards.OnLoaded += SetOutroInfo;
            AllianceRatingRewards.OnLoaded += SetOutroInfo;
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();

            // Mirrors OnEnabled so that a disabled context gets no outro updates and re-enabling
            // does not add the handlers twice.
            PersonalRatingRewards.OnLoaded -= SetOutroInfo;
            AllianceRatingRewards.OnLoaded -= SetOutroInfo;
        }

        /// <summary>
        /// Works from the Quest field set by Set, not from the quest parameter.
        /// </summary>
        protected virtual void SetInfo(UserReadGuard user, QuestState questState, QuestCompletionTournament completion, Quest quest)
        {
            var displayMode = TournamentHelper.GetTournamentInfoDisplayState(user, Quest, questState);

            List<BonusScale> questUserBonusScale = Quest.TournamentUserPointsBonuses;
            long collectedUserPoints = TournamentHelper.GetTotalCollectedUserPoints(completion.GatheredUserPoints);
            List<BonusScale> allianceBonusScale = TournamentHelper.GetTournamentAlliancePointsBonuses(Quest, displayMode);
            // A null scale means the current display mode has no alliance point bonuses.
            _pureAllianceBonusesExistence = allianceBonusScale != null;

            _bonusScaleCoef = TournamentHelper.GetTournamentMultiplier(Quest, completion, questState, displayMode);

            // The alliance point threshold applies only when alliance bonuses exist; otherwise it
            // is 0.
            int allicanceReqiredPoints = (_pureAllianceBonusesExistence) ? Quest.UserRequiredPoints : 0;

            // Example: with UserRequiredPoints 500 and AllianceUserPoints 300 the alliance scales
            // become null, so the alliance list is built with no bonus scales.
            List<BonusScale> allianceRewzrdScales = completion.AllianceUserPoints >= allicanceReqiredPoints
                ? allianceBonusScale
                : null;

            var rewardGroup = new TournamentTrophyGroupParams
            {
                BonusScales = questUserBonusScale,
                QuestState = questState,
                Quest = Quest,
                BonusScaleCoeff = _bonusScaleCoef,
                CollectedPoints = collectedUserPoints
            };

            // Passed by ref to both helper calls. Entries from the first call are appended to the
            // personal list. JustAllianceRewards then shows whatever the list holds after the
            // second call.
            List<TournamentTrophyGroupItemParams> justAllianceRewards = new List<TournamentTrophyGroupItemParams>();
            List<TournamentTrophyGroupItemParams> personalRewards = TournamentRewardHelper.GetTournamentTrophyParams(user, rewardGroup, ref justAllianceRewards, true);
            personalRewards.AddRange(justAllianceRewards);

            PersonalRewards.Set(user, personalRewards);

            // The same parameter object is reused for the alliance pass; only the scales and the
            // points change, while the quest, the state and the multiplier carry over.
            rewardGroup.BonusScales = allianceRewzrdScales;
            rewardGroup.CollectedPoints = completion.AllianceOverallPoints;
            List<TournamentTrophyGroupItemParams> allianceRewards = TournamentRewardHelper.GetTournamentTrophyParams(user, rewardGroup, ref justAllianceRewards, true);

            AllianceRewards.Set(user, allianceRewards);
            JustAllianceRewards.Set(user, justAllianceRewards);

            // Each flag is true only when its list has entries and none of them is selected yet.
            PersonalSelectableBonusExistance.Set(IsRewardExistance(PersonalRewards));
            AllianceSelectableBonusExistance.Set(IsRewardExistance(AllianceRewards));
            JustAllianceSelectableBonusExistance.Set(IsRewardExistance(JustAllianceRewards));

            PersonalRatingRewards.Set(user, Quest, questState, true);
            AllianceRatingRewards.Set(user, Quest, questState, true);
            BonusScaleCoef.Set(_bonusScaleCoef);
            // Sharing is offered only when personal rewards exist.
            SetFacebookSharingStatus(PersonalRewards.Count > 0);
            SetOutroInfo(questState, completion);
        }

        private static bool IsRewardExistance(ContextList<TournamentTrophyGroupItemContext<TournamentTrophyItemContext>> list)
        {
            // An empty list gives false; a non-empty list gives true only while GetSelectedReward
            // returns null.
            return list.Count > 0 && TournamentRewardHelper.GetSelectedReward(list.List) == null;
        }

        #region OutroInfo

        /// <summary>
        /// Sets the outcome state, the multiplier description, the button text, the closing text
        /// and the alliance effect flag.
        /// </summary>
        private void SetOutroInfo(QuestState questState, QuestCompletionTournament completion)
        {
            // True as soon as any reward list has entries or either rating context is visible,
            // whether or not a selection has been made.
            bool hasUnselectedRewards = PersonalRewards.Count > 0 || AllianceRewards.Count > 0
                || JustAllianceRewards.Count > 0 || PersonalRatingRewards.IsVisible
                || AllianceRatingRewards.IsVisible;
            // Maps the raw quest state plus that flag to the PvpQuestState that OnClick checks.
            TournameQuestState = TournamentHelper.GetTournamentState(questState.StateId, hasUnselectedRewards);

            TournamentStateId.Set((int)TournameQuestState);
            MultipierDescriptionText.Set(TournamentHelper.GetRewardMultiplierText(hasUnselectedRewards, _bonusScaleCoef > 1));
            ButtonText.Set(GlobalEventsHelper.GetStartMissionButtonText(questState.StateId, hasUnselectedRewards));
            Text.Set(TournamentHelper.GetAutroTournamentText(hasUnselectedRewards, Quest, completion.AllianceUserPoints, _pureAllianceBonusesExistence));

            // Opens its own user read guard, released by the using block, because the OnLoaded
            // callers pass no guard. HasReward depends only on the alliance tactics effect bonus.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                HasReward.Set(user.Alliance.Tactics.EffectsBonus != null);
            }
        }

        private void SetFacebookSharingStatus(bool personalRewardExistance)
        {
            // All three must hold: the feature setting, a connected Facebook session and personal
            // rewards.
            FacebookSharing.Set(AppModel.Settings.Features.FbSharingEnabled && AppViewModel.Facebook.IsConnected && personalRewardExistance);
        }

        #endregion

        /// <summary>
        /// Runs only after the close command reports success: it closes the forms synchronously and
        /// then opens the sector.
        /// </summary>
        protected virtual void OnQuestClosed()
        {
            AppViewModel.Forms.CloseSync();
            AppViewModel<MainSceneManager>.Impl.OpenSector();
        }

        /// <summary>
        /// Empty hook, called when the close command starts.
        /// </summary>
        protected virtual void OnQuestCloseStarted()
        {
        }

        /// <summary>
        /// Sends the close command. A won tournament needs a selection in every non-empty reward
        /// list first.
        /// </summary>
        public void OnClick()
        {
            if (QuestStateRef.IsNull || CommandInProgress)
            {
                return;
            }

            // Stays null when the outcome is not Won or when both lists are empty; the command is
            // then sent with no decision.
            List<int> decisionParam = null;

            if (TournameQuestState == PvpQuestState.Won)
            {
                bool existPersonalRewards = PersonalRewards.Count > 0;
                bool existAllianceRewards = AllianceRewards.Count > 0;
                List<int> selectedPersonalReward = TournamentRewardHelper.GetSelectedReward(PersonalRewards.List);
                List<int> selectedAllianceReward = TournamentRewardHelper.GetSelectedReward(AllianceRewards.List);

                // && binds tighter than ||, so any non-empty list without a selection shows the
                // message box and sends no command.
                if (existPersonalRewards && selectedPersonalReward == null ||
                    existAllianceRewards && selectedAllianceReward == null)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-bonusWasNotSelected"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
                    return;
                }
                if (existPersonalRewards && existAllianceRewards)
                {
                    // Personal ids come first, then alliance ids; for example [3] and [7] give [3,
                    // 7].
                    decisionParam = selectedPersonalReward.Concat(selectedAllianceReward).ToList();
                }
                else if (existPersonalRewards)
                {
                    decisionParam = selectedPersonalReward;
                }
                else if (existAllianceRewards)
                {
                    decisionParam = selectedAllianceReward;
                }
            }

            // CommandInProgress covers the whole life of the command. OnQuestClosed runs only on
            // success, while the finished callback clears the flag in every case.
            new CloseQuestCmd(QuestStateRef, decisionParam)
                .IfStarting(cmd =>
                {
                    CommandInProgress = true;
                    OnQuestCloseStarted();
                })
                .IfFinished(cmd =>
                {
                    CommandInProgress = false;
                })
                .IfOk(cmd =>
                {
                    OnQuestClosed();
                })
                .Execute();
        }

        public void Share()
        {
            // Does not check the FacebookSharing flag itself.
            AppViewModel.Facebook.Share(ShareActionBuilder.Build(ShareActionBuilder.OGStoryType.PlaceInTournament));
        }
    }
}
