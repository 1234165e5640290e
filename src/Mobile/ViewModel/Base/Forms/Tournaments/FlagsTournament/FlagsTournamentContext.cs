/*
 * Hosts the flags tournament form with three tabs: description, flags and alliance rating. The
 * constructor builds one tab context per Tab value in enum order and loads the alliance city.
 * Initialize checks that a quest state reference is present and that the quest tracks alliance
 * city flags, closing the form otherwise, and then sets the header texts. Subscribe passes the
 * quest reference to every tab that implements ITournamentTabContext and wires tab events. Refresh
 * selects the tab stored in State, which OnTabIndexChange keeps in step with the user's choice.
 */
using System;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class FlagsTournamentContext : FormContext<FlagsTournamentContext.State>
    {
        #region Logging

        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        public enum Tab
        {
            Description,
            FlagsInfo,
            AllianceRating
        }

        /// <summary>
        /// Open request for the form; TabToOpen is also overwritten as the user switches tabs, so a
        /// later Refresh restores the last tab.
        /// </summary>
        public class State
        {
            public Tab TabToOpen;
            public TournamentFlagsTabContext.Tab FlagsTabToOpen;
            public UserRef<QuestState> TournamentUserRef;
            public bool ShowOwnFlag;
            public bool ShowAllLeague;

            public State()
            {
            }

            /// <summary>
            /// The sub-tab defaults to the current alliance flag view; ShowOwnFlag and
            /// ShowAllLeague keep their default of false.
            /// </summary>
            public State(Tab tabToOpen, UserRef<QuestState> questRef, TournamentFlagsTabContext.Tab subTab = TournamentFlagsTabContext.Tab.CurrentAllianceFlag)
            {
                TabToOpen = tabToOpen;
                TournamentUserRef = questRef;
                FlagsTabToOpen = subTab;
            }
        }

        public readonly FlagsTournamentInfoContext Info = new FlagsTournamentInfoContext();
        public readonly TournamentFlagsTabContext Flags = new TournamentFlagsTabContext();

        public readonly TabsContext Tabs;

        public readonly IntProperty QuestStateId = new IntProperty();

        public FlagsTournamentContext()
        {
            // Enum.GetValues returns values sorted by number, so tab positions equal the Tab
            // values; Refresh, OnTabIndexChange and OpenFlagsTab depend on this.
            Tab[] tabs = (Tab[])(Enum.GetValues(typeof(Tab)));
            IContext[] contextTabs = new IContext[tabs.Length];

            for (int i = 0; i < tabs.Length; i++)
            {
                contextTabs[i] = CreateContextByTab(tabs[i]);
            }

            Tabs = new TabsContext(contextTabs);

            // City loading starts at construction; Subscribe later skips all wiring if
            // user.Alliance.City is null.
            using (var user = AppModel.EditUserOrUseCurrent())
            {
                user.Alliance.City.LoadCity();
            }
        }

        protected override void Initialize(UserReadGuard user)
        {
            CheckEmptyState();
            if (CurrentState.TournamentUserRef.IsNull)
            {
                // Without a tournament reference the form is closed synchronously and nothing else
                // is set.
                AppViewModel.Forms.CloseSync();
                return;
            }
            var state = CurrentState.TournamentUserRef.Get(user);
            var quest = user.Quests[state.QuestId];
            if (quest == null)
            {
                return;
            }

            var statistics = quest.StatisticsWeights;
            // Only quests whose statistics weights include AllianceCityFlags are flags
            // tournaments; any other quest is logged and closes the form.
            if (statistics.FirstOrDefault(s => s.StatsType == TournamentStatsType.AllianceCityFlags) == null)
            {
                Log.Debug("FlagsTournamentContext: wrong tournament type");
                AppViewModel.Forms.Close();
                return;
            }

            string extraHelpText;
            string helpText;
            
            TournamentHelper.FillTournamentHelperText(quest, out extraHelpText, out helpText);

            HelpText.Set(helpText);
            ExtraHelpText.Set(extraHelpText);
            TitleText.Set((string)quest.Name);

            // Hands the requested sub-tab and league filter to the flags tab before it is shown.
            Flags.SetDefaultParameters(CurrentState.FlagsTabToOpen, CurrentState.ShowAllLeague);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // After this early return, tab handlers and tab quest references are never set;
            // OnDisabled still removes the handlers, which does nothing for handlers never added.
            if (CurrentState.TournamentUserRef.IsNull || user.Alliance.City == null)
            {
                return;
            }
            var state = CurrentState.TournamentUserRef.Get(user);
            Subscriber.Enable(user.Quests.QuestStateChanged, state);
            Subscriber.Enable(user.Alliance.City.OnChanged);

            InitTabs(user, CurrentState.TournamentUserRef);
            Tabs.OnTabIndexChange += OnTabIndexChange;
            Info.OnOpenFlagsTab += OpenFlagsTab;
        }

        protected override void OnDisabled()
        {
            Tabs.OnTabIndexChange -= OnTabIndexChange;
            Info.OnOpenFlagsTab -= OpenFlagsTab;
        }

        protected void InitTabs(UserReadGuard user, UserRef<QuestState> questStateRef)
        {
            if (questStateRef.IsNull)
            {
                return;
            }

            // Tab contexts that do not implement ITournamentTabContext are skipped.
            var tabs = Tabs.OfType<ITournamentTabContext>();
            foreach (var tab in tabs)
            {
                tab.Set(user, questStateRef);
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (CurrentState == null || CurrentState.TournamentUserRef.IsNull)
            {
                return;
            }
            // Re-applies the stored tab on every refresh; because OnTabIndexChange writes the
            // user's choice back to TabToOpen, this does not undo manual switching.
            Tabs.Index = (int)CurrentState.TabToOpen;

            var state = CurrentState.TournamentUserRef.Get(user);
            // Exposes the quest state as a number for the view.
            QuestStateId.Set((int)state.StateId);
        }

        private IContext CreateContextByTab(Tab tab)
        {
            switch (tab)
            {
                case Tab.Description:
                    return Info;
                case Tab.FlagsInfo:
                    return Flags;
                case Tab.AllianceRating:
                    return new FlagsTournamentAllianceRatingsContext();
                default:
                    // Any Tab value without a case gives a null tab context.
                    return null;
            }
        }

        private void OnTabIndexChange()
        {
            CurrentState.TabToOpen = (Tab)Tabs.Index;
        }

        private void OpenFlagsTab(int tabIndex)
        {
            Flags.SetDefaultParameters((TournamentFlagsTabContext.Tab) tabIndex, CurrentState.ShowAllLeague);
            // Index 1 is Tab.FlagsInfo; the sub-tab is set first so the flags tab opens on the
            // requested view.
            Tabs.Index = 1;
        }
    }
}
