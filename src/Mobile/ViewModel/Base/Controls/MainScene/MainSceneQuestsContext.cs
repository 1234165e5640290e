/*
 * Drives the quest and shortcut area of the main scene. Refresh reads the current user and turns
 * quest states, level and alliance data into visibility flags and per-button contexts that the
 * view binds to. Subscribe enables the user model events this area depends on. Each button context
 * fills itself from the same user guard through its own Set call. Click handlers capture a quest
 * state reference under a short read guard and then open the quest info form with it.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    public class MainSceneQuestsContext : RefreshableContext
    {
        public readonly BoolProperty ShowJoinAllianceButton = new BoolProperty();
        public readonly BoolProperty ShowBraredexIDQuest = new BoolProperty();
        public readonly BoolProperty ShowFBQuest = new BoolProperty();
        public readonly BoolProperty ShowEnterWebVersionQuest = new BoolProperty();
        public readonly BoolProperty ShowGlobalEventButton = new BoolProperty();
        public readonly DailyQuestButtonContext DailyQuestButton = new DailyQuestButtonContext();
        /// <summary>
        /// Assigned in the constructor rather than inline, so that derived contexts can supply
        /// their own button type through GetMyItemsButtonContext.
        /// </summary>
        public readonly MyItemsButtonContext MyItemsButton;
        public readonly RadarButtonContext RadarButton = new RadarButtonContext();
        public readonly AggressivePackButtonContext AggressivePackButton = new AggressivePackButtonContext();
        public readonly TreasureBoxButtonContext TreasureBoxButton = new TreasureBoxButtonContext();
        public readonly VariableContext<GlobalEventSelectorItemContext> GlobalEventButton = new VariableContext<GlobalEventSelectorItemContext>(null);

        public MainSceneQuestsContext()
        {
            MyItemsButton = GetMyItemsButtonContext();
        }

        /// <summary>
        /// Called from the constructor, so an override runs before the derived class's constructor
        /// body and must not rely on fields that body sets.
        /// </summary>
        protected virtual MyItemsButtonContext GetMyItemsButtonContext()
        {
            return new MyItemsButtonContext();
        }

        /// <summary>
        /// Each enabled source is a model event whose change can alter one of the flags or button
        /// contexts filled in Refresh. The generic forms name the payload type that event carries.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(user.Quests.DailyQuestsChanged);
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
            Subscriber.Enable<Core.Model.Gameplay.Alliances.Data.AllianceMission>(user.Alliance.Missions.OnMissionChanged);
            Subscriber.Enable(user.Effect.OnEffectsChanged);
            Subscriber.Enable<Core.Model.Gameplay.Bluelight.Data.BluelightState>(user.Bluelight.OnChanged);
            Subscriber.Enable(user.Alliance.Tactics.OnChanged);
            Subscriber.Enable(user.Experience.OnLevelChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            ShowJoinAllianceButton.Set(GetAllianceButtonVisibility(user));
            ShowBraredexIDQuest.Set(GetBraredexIdButtonVisibility(user));
            ShowFBQuest.Set(GetFbQuestButtonVisibility(user));
            ShowEnterWebVersionQuest.Set(GetWebVersionButtonVisibility(user));

            // Uses the overload that takes the already open guard, so no second read guard is
            // opened during Refresh.
            SetGlobalEventsSelector(user);

            DailyQuestButton.Set(user);
            MyItemsButton.Set(user);
            RadarButton.Set(user);
            AggressivePackButton.Set(user);
            TreasureBoxButton.Set(user);
        }

        /// <summary>
        /// Passed to GlobalEventsHelper as a callback. No guard is handed in, so it opens its own
        /// and disposes it when the rebuild is done.
        /// </summary>
        private void SetGlobalEventsSelector()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                SetGlobalEventsSelector(user);
            }
        }
        private void SetGlobalEventsSelector(UserReadGuard user)
        {
            // For example, with a configured level of 10, a level 9 player gets the button hidden
            // and the helper is never called, while a level 10 player proceeds.
            var isCorrectRangeLevel = AppModel.Settings.Features.GlobalEventsRangeLevel <= user.Experience.Level;

            if (!isCorrectRangeLevel)
            {
                ShowGlobalEventButton.Set(false);
                return;
            }

            // The helper receives the parameterless overload so it can start a rebuild later. A
            // null result hides the button and is still stored in GlobalEventButton.
            var globalEventItem = GlobalEventsHelper.GetGlobalEventContextToShow(user, SetGlobalEventsSelector, false);

            ShowGlobalEventButton.Set(globalEventItem != null);
            GlobalEventButton.SetValue(globalEventItem);
        }
        #region Visibility getters
        /// <summary>
        /// The button stays visible until fluent quest 15002 appears in the completed list, and
        /// only once the player reaches the alliance minimum member level. For example, with a
        /// minimum of 5, a level 4 player does not see it.
        /// </summary>
        private static bool GetAllianceButtonVisibility(UserReadGuard user)
        {
            return !System.Linq.Enumerable.Contains(user.Quests.CompletedFluentQuests, 15002)
                && user.Experience.Level >= StaticData.Current.AllianceData.MinimumMemberLevel;
        }

        /// <summary>
        /// For example, a level 19 player with an open, uncompleted state does not see the button,
        /// while at level 20 it appears.
        /// </summary>
        private static bool GetBraredexIdButtonVisibility(UserReadGuard user)
        {
            return user.Quests.BraredexIdState != null
                && user.Quests.BraredexIdState.StateId != Core.Model.Gameplay.Quests.Data.QuestStateId.Completed
                && user.Experience.Level >= 20;
        }

        /// <summary>
        /// Unlike the other quest buttons, this one has no level or skip check, so any existing,
        /// uncompleted Facebook quest state shows it.
        /// </summary>
        private static bool GetFbQuestButtonVisibility(UserReadGuard user)
        {
            return user.Quests.FacebookIdState != null && user.Quests.FacebookIdState.StateId != Core.Model.Gameplay.Quests.Data.QuestStateId.Completed;
        }

        /// <summary>
        /// A state that QuestsHelper reports as skipped hides the button even when it is not
        /// completed.
        /// </summary>
        private static bool GetWebVersionButtonVisibility(UserReadGuard user)
        {
            return user.Quests.EnterWebVersionState != null
                && user.Quests.EnterWebVersionState.StateId != Core.Model.Gameplay.Quests.Data.QuestStateId.Completed
                && !QuestsHelper.IsQuestStateSkipped(user.Quests.EnterWebVersionState);
        }
        #endregion

        #region Handlers
        /// <summary>
        /// The join-alliance quest is found by its prototype id rather than by a dedicated state
        /// property. The read guard is disposed before the form opens, so only the UserRef built
        /// inside it is passed on.
        /// </summary>
        public void OnJoinAlliAnceClick()
        {
            UserRef<Core.Model.Gameplay.Quests.Data.QuestState> state;

            using (var user = AppModel.ReadUser())
            {
                state = UserRef.Make(user, user.Quests.GetStateByPrototype(FluentQuestId.JoinAlliance));
            }

            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(state));
        }

        /// <summary>
        /// This follows the same pattern as the join-alliance handler, using the BraredexId state
        /// that the visibility check tested.
        /// </summary>
        public void OnBraredexIDQuestClick()
        {
            UserRef<Core.Model.Gameplay.Quests.Data.QuestState> state;

            using (var user = AppModel.ReadUser())
            {
                state = UserRef.Make(user, user.Quests.BraredexIdState);
            }

            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(state));
        }

        public void OnFBQuestClick()
        {
            UserRef<Core.Model.Gameplay.Quests.Data.QuestState> state;

            using (var user = AppModel.ReadUser())
            {
                state = UserRef.Make(user, user.Quests.FacebookIdState);
            }

            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(state));
        }

        public void OnEnterWebVersionQuestClick()
        {
            UserRef<Core.Model.Gameplay.Quests.Data.QuestState> state;

            using (var user = AppModel.ReadUser())
            {
                state = UserRef.Make(user, user.Quests.EnterWebVersionState);
            }

            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(state));
        }
       
        #endregion
    }
}
