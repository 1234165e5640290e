/*
 * Drives a form that shows one step of a raid-location story: the step's intro or outro text, the
 * attacking and defensive locations for that step, and the quest tied to it. Open works out the
 * story and step from the user's story quest or from completed progress, then opens the form with
 * a State. Subscribe picks which model events trigger a refresh. Refresh sets every visibility
 * flag and text from static story data, the user's raids and the matching opened quest.
 * State.DisplayFirstPage chooses between an info page and a locations page. Refresh also stores
 * the quest reference, id and new-quest flag that OnNext and OnComplete read later.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.Radar;

namespace Assets.Mobile.ViewModel.Base.Forms.SideMissions
{
    public class SideMissionContext : FormContext<SideMissionContext.State>
    {
        /// <summary>
        /// Assigned only by Refresh when a matching quest exists, and OnComplete closes the quest
        /// through it; isNewQuest is reset on every Refresh but questId keeps its last value.
        /// </summary>
        private UserRef<QuestState> questStateRef;
        private bool isNewQuest;
        private int questId;
        public readonly Collection<TrophyItemRegularContext> QuestReward = new Collection<TrophyItemRegularContext>();

        public readonly RaidLocationContext Attacking = new RaidLocationContext();
        public readonly RaidLocationContext Defensive = new RaidLocationContext();

        public readonly SideMissionFormItemContext StoryItem = new SideMissionFormItemContext();
        public readonly SideMissionFormItemContext LevelUpItem = new SideMissionFormItemContext();

        public readonly BoolProperty ShowLocations = new BoolProperty();

        public readonly BoolProperty ShowAttacking = new BoolProperty();
        public readonly BoolProperty ShowDefensive = new BoolProperty();
        public readonly BoolProperty ShowNextButton = new BoolProperty();
        public readonly BoolProperty ShowRadarButton = new BoolProperty();
        public readonly BoolProperty ShowDescriptionButton = new BoolProperty();
        public readonly BoolProperty ShowCompleteButton = new BoolProperty();
        public readonly BoolProperty ShowCloseButton = new BoolProperty();
        public readonly StringProperty MissionText = new StringProperty();
        public readonly StringProperty StepTitle = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly IntProperty ImageIndex = new IntProperty(-1);
        public readonly BoolProperty ShowRewards = new BoolProperty();
        public readonly BoolProperty ShowInfo = new BoolProperty();
        public readonly BoolProperty IsUnavailable = new BoolProperty();
        public readonly BoolProperty IsStoryRequired = new BoolProperty();
        public readonly BoolProperty IsLevelUpRequired = new BoolProperty();
        public readonly Collection<TrophyItemRegularContext> AttackingReward = new Collection<TrophyItemRegularContext>();
        public readonly Collection<TrophyItemRegularContext> DefensiveReward = new Collection<TrophyItemRegularContext>();

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-sideMission-header");
        }

        protected override void Subscribe(UserReadGuard user)
        {
            QuestState state = GetQuest(user);
            if (state != null)
            {
                // The info page is shown unless the quest is already in progress; while on it,
                // only changes to this quest are watched and the raid events below are not
                // subscribed.
                CurrentState.DisplayFirstPage = state.StateId != QuestStateId.InProgress;
                Subscriber.Enable(user.Quests.QuestStateChanged, (s) => s.QuestId == state.QuestId);
                if (CurrentState.DisplayFirstPage)
                {
                    return;
                }
            }

            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(user.Raids.LocationsChanged);
            // Only a change to the location of the current story and step triggers a refresh.
            Subscriber.Enable(
                user.Raids.LocationChanged,
                (location) =>
                location.StoryInfo != null && location.StoryInfo.StoryId == CurrentState.StoryId &&
                location.StoryInfo.StepId == CurrentState.StepId);
        }

        protected override void Refresh(UserReadGuard user)
        {
            isNewQuest = false;

            // Null when the user has no raid data; otherwise a possibly empty list of locations
            // for this story and step, where an empty list still counts as hasLocations but yields
            // null locations below.
            List<RaidLocation> locations =
                user.Raids == null || user.Raids.Locations == null
                    ? null
                    : user.Raids.Locations
                    .Where((l) => l.StoryInfo != null && l.StoryInfo.StoryId == CurrentState.StoryId && l.StoryInfo.StepId == CurrentState.StepId)
                    .ToList();
            // Without static data for the story or step, Refresh returns and leaves every property
            // as it was.
            RaidLocationStoryType story = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault((storyType) => storyType.StoryId == CurrentState.StoryId);
            if (story == null)
            {
                return;
            }
            RaidLocationStoryTypeStep step = story.Steps.FirstOrDefault((s) => s.StepId == CurrentState.StepId);
            if (step == null)
            {
                return;
            }

            bool hasLocations = locations != null;
            RaidLocation attackingLocation = !hasLocations ? null : locations.FirstOrDefault((l) => l.KindId == RaidLocationKindId.Attacking);
            RaidLocation defensiveLocation = !hasLocations ? null : locations.FirstOrDefault((l) => l.KindId == RaidLocationKindId.Defensive);

            ImageIndex.Set(CurrentState.StepId);
            StepTitle.Set(step.Name);

            // A step counts as done once the completed step reaches it: with StepId 2, a completed
            // step of 3 gives isCompletedQuest true, while 1 with no quest makes the step
            // unavailable.
            int userStepIndex = user.Raids == null ? 0 : user.Raids.GetCompletedStep(CurrentState.StoryId);

            bool isCompletedQuest = userStepIndex >= CurrentState.StepId;
            QuestState quest = GetQuest(user);

            IsUnavailable.Set(quest == null && userStepIndex < CurrentState.StepId);
            if (IsUnavailable)
            {
                SetUnavailableInfo(user, step);
                return;
            }

            // A quest still in the New state is started as soon as the form shows it, and its
            // bonuses fill QuestReward.
            if (quest != null)
            {
                questStateRef = new UserRef<QuestState>(user, quest);
                isNewQuest = quest.StateId == QuestStateId.New;
                questId = quest.QuestId;
                if (isNewQuest)
                {
                    new StartQuestCmd(questId).Execute();
                }
                QuestReward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, user.Quests.GetBonuses(user.Quests[questId], quest)));
            }

            // With no quest and the step already done, the info page is forced and shows the
            // outro, the locations and a close button.
            bool displayFirstpage = quest == null && isCompletedQuest;
            if (displayFirstpage)
            {
                CurrentState.DisplayFirstPage = true;
            }

            // Info page cases: a quest that is not done shows Next; a done quest shows Complete
            // and its rewards if any; the forced page shows Close and locations instead.
            if (CurrentState.DisplayFirstPage)
            {
                ShowRewards.Set(quest != null && QuestReward.Count != 0 && isCompletedQuest);
                ShowLocations.Set(displayFirstpage);

                ShowInfo.Set(true);
                ShowCloseButton.Set(displayFirstpage);
                ShowRadarButton.Set(false);
                ShowDescriptionButton.Set(false);
                ShowNextButton.Set(!isCompletedQuest);
                ShowCompleteButton.Set(isCompletedQuest && !displayFirstpage);
            }
            else
            {
                ShowRewards.Set(quest != null && QuestReward.Count != 0);
                ShowLocations.Set(true);

                ShowInfo.Set(false);
                ShowCloseButton.Set(false);
                ShowRadarButton.Set(true);
                ShowDescriptionButton.Set(true);
                ShowNextButton.Set(false);
                ShowCompleteButton.Set(false);
            }

            if (ShowLocations)
            {
                // A location is shown only when its strength is between 1 and 5 inclusive, so a
                // strength of 0 or 6 hides it.
                ShowAttacking.Set(!IsUnavailable && attackingLocation != null && attackingLocation.Strength <= 5 && attackingLocation.Strength >= 1);
                ShowDefensive.Set(!IsUnavailable && defensiveLocation != null && defensiveLocation.Strength <= 5 && defensiveLocation.Strength >= 1);

                if (ShowAttacking)
                {
                    Attacking.Set(user, attackingLocation);
                }

                if (ShowDefensive)
                {
                    Defensive.Set(user, defensiveLocation);
                }
            }

            // When neither location is visible, the completed-quest text replaces the normal
            // description.
            bool isCompletedMission = !ShowAttacking && !ShowDefensive;
            string descriptionLocText = !isCompletedMission ? "forms-sideMission-descriptionText" : "forms-sideMission-completedQuest";
            Description.Set(Localizer.Instance.Localize(descriptionLocText));
            // The intro is used on both pages except the forced info page of a finished step,
            // which uses the outro.
            MissionText.Set(!displayFirstpage ? step.Intro : step.Outro);
        }

        /// <summary>
        /// Finds the first opened quest that has a raid-location completion pointing at this story
        /// and step, or null.
        /// </summary>
        private QuestState GetQuest(UserReadGuard user)
        {
            return user.Quests.OpenedStates.FirstOrDefault(
                (state) => state.Completions != null &&
                       state.Completions.Any(
                           (completion) => completion.RaidLocation != null
                                           && completion.RaidLocation.StoryId == CurrentState.StoryId
                                           && completion.RaidLocation.StepId == CurrentState.StepId));
        }

        /// <summary>
        /// Locked view: everything but Close is hidden, and the step's attacking and defensive
        /// bonuses are previewed. For StepId 3 and StartLevel 10, the story requirement points at
        /// step 2 with level 9 and the level-up requirement is level 9. Step 1 or StartLevel 1
        /// turns the matching requirement off.
        /// </summary>
        private void SetUnavailableInfo(UserReadGuard user, RaidLocationStoryTypeStep step)
        {
            IsUnavailable.Set(true);

            Description.Set(Localizer.Instance.Localize("forms-sideMission-lockedDescription"));

            ShowLocations.Set(false);

            ShowAttacking.Set(false);
            ShowDefensive.Set(false);
            ShowNextButton.Set(false);
            ShowRadarButton.Set(false);
            ShowDescriptionButton.Set(false);
            ShowCompleteButton.Set(false);
            ShowCloseButton.Set(true);
            ShowInfo.Set(false);
            ShowRewards.Set(false);

            if (CurrentState.StepId > 1)
            {
                StoryItem.Set(step.StartLevel - 1, CurrentState.StoryId, CurrentState.StepId - 1, 0, step.Name);
                IsStoryRequired.Set(true);
            }
            else
            {
                IsStoryRequired.Set(false);
            }

            if (step.StartLevel > 1)
            {
                LevelUpItem.Set(step.StartLevel - 1);
                IsLevelUpRequired.Set(true);
            }
            else
            {
                IsLevelUpRequired.Set(false);
            }

            AttackingReward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, step.AttackingLocationBonus));
            DefensiveReward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, step.DefensiveLocationBonus));
        }

        /// <summary>
        /// Switches to the info page and refreshes without changing subscriptions.
        /// </summary>
        public void OnDescription()
        {
            CurrentState.DisplayFirstPage = true;
            MarkAsDirty();
        }

        public void OnRadar()
        {
            AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
        }

        /// <summary>
        /// For a new quest, resubscribing reruns Subscribe. That recomputes DisplayFirstPage from
        /// the quest state and adds the raid subscriptions that were skipped on the info page.
        /// </summary>
        public void OnNext()
        {
            CurrentState.DisplayFirstPage = false;
            if (isNewQuest)
            {
                MarkAsDirtyAndResubscribe();
            }
            else
            {
                MarkAsDirty();
            }
        }

        /// <summary>
        /// A new quest is started first and closed only if the start succeeds; otherwise it is
        /// closed at once.
        /// </summary>
        public void OnComplete()
        {
            if (!questStateRef.IsNull)
            {
                if (isNewQuest)
                {
                    new StartQuestCmd(questId).IfOk((cmd) => Close(questStateRef)).Execute();
                }
                else
                {
                    Close(questStateRef);
                }
            }
        }

        /// <summary>
        /// Drops every side mission form stacked directly beneath this one, then reopens the form
        /// before them.
        /// </summary>
        public void OnClose()
        {
            while (AppViewModel.Forms.PreviousForm.Type == FormType.SideMissionForm)
            {
                AppViewModel.Forms.RemovePreviousSync();
            }
            AppViewModel.Forms.OpenPrevious();
        }

        /// <summary>
        /// The form closes only after the server accepts closing the quest.
        /// </summary>
        private static void Close(UserRef<QuestState> stateRef)
        {
            new CloseQuestCmd(stateRef).IfOk((cmd) =>
                                                 {
                                                     AppViewModel.Forms.Close();
                                                 }).Execute();
        }

        /// <summary>
        /// The user guard is disposed before the form opens; nothing opens when the story cannot be
        /// resolved.
        /// </summary>
        public static void Open()
        {
            int storyId;
            int stepId;

            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                if (!GetCurrentStory(user, out storyId, out stepId))
                {
                    return;
                }
            }

            AppViewModel.Forms.Open(FormType.SideMissionForm, new State { StoryId = storyId, StepId = stepId });
        }

        /// <summary>
        /// Without a story quest, it falls back to the current story, or story 1, with the
        /// completed step as stepId, and always succeeds. With a story quest, it takes both ids
        /// from its first raid-location completion and fails if there is none or either id is null.
        /// </summary>
        public static bool GetCurrentStory(UserReadGuard user, out int storyId, out int stepId)
        {
            storyId = 1;
            stepId = 0;
            QuestState storyQuest = user.Quests.RaidStoryState;
            if (storyQuest == null)
            {
                RaidLocationStoryType currentStory = user.Raids.GetCurrentStory();

                if (currentStory != null)
                {
                    storyId = currentStory.StoryId;
                }

                stepId = user.Raids.GetCompletedStep(storyId);
                return true;
            }

            QuestCompletion completion = storyQuest.Completions.FirstOrDefault((c) => c.RaidLocation != null);

            if (completion == null)
            {
                return false;
            }
            QuestCompletionRaidLocation location = completion.RaidLocation;
            
            if (location.StoryId == null || location.StepId == null)
            {
                return false;
            }
            
            storyId = location.StoryId.Value;
            stepId = location.StepId.Value;
            return true;
        }

        /// <summary>
        /// DisplayFirstPage starts true, so the form opens on the info page until Subscribe or
        /// Refresh changes it.
        /// </summary>
        public class State
        {
            public int StoryId;
            public int StepId;
            public bool DisplayFirstPage = true;
        }
    }
}
