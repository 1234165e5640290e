/*
 * Tournament form that shows one quest across four tabs: description, personal rating, alliance
 * rating and alliance members rating. The constructor builds one context per Tab value through
 * virtual factory methods that subclasses can override. Subscribe closes the form when the state
 * has no quest reference. Otherwise it sets the title and help texts, subscribes to quest state
 * changes and hands the reference to every tab that implements ITournamentTabContext. Refresh
 * selects the tab named in the state and sets the flags that say which point bonuses and the
 * alliance members ranking apply.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentContext : FormContext<TournamentContext.State>
    {
        /// <summary>
        /// The order of these values is the tab order. The constructor builds contexts in
        /// Enum.GetValues order, and Refresh casts TabToOpen straight to Tabs.Index, so reordering
        /// or adding values changes both.
        /// </summary>
        public enum Tab
        {
            Description,
            PersonalRating,
            AllianceRating,
            AllianceMembersRating
        }

        public class State
        {
            /// <summary>
            /// Applied on every Refresh.
            /// </summary>
            public Tab TabToOpen;
            /// <summary>
            /// A null reference makes Subscribe close the form.
            /// </summary>
            public UserRef<QuestState> TournamentUserRef;
        }

        public readonly TabsContext Tabs;

        public readonly BoolProperty UserPointsExistance = new BoolProperty();
        public readonly BoolProperty AlliancePointsExistance = new BoolProperty();
        public readonly BoolProperty AllianceMembersRankingActivity = new BoolProperty();

        public TournamentContext()
        {
            // Enum.GetValues returns the values in ascending order, so slot i holds the context
            // for the Tab whose value is i while the values run 0 to 3.
            Tab[] allTablValues = (Tab[])Enum.GetValues(typeof(Tab));
            IContext[] tabsContexts = new IContext[allTablValues.Length];

            for (int i = 0; i < allTablValues.Length; i++)
            {
                // CreateContextByTab returns null for a value it does not handle, and that null
                // would go into TabsContext.
                tabsContexts[i] = CreateContextByTab(allTablValues[i]);
            }

            Tabs = new TabsContext(tabsContexts);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Without a state or a quest reference there is nothing to show, so the form closes
            // synchronously.
            if (CurrentState == null || CurrentState.TournamentUserRef.IsNull)
            {
                AppViewModel.Forms.CloseSync();
                return;
            }

            CheckEmptyState();

            // Resolves the stored reference against the guard passed into this call.
            QuestState questState = CurrentState.TournamentUserRef.Get(user);
            Quest quest = user.Quests[questState.QuestId];

            // An unknown quest stops here, before the subscription, the title and the tab setup.
            if (quest == null)
            {
                return;
            }

            SetUpTournamentHelper(quest);

            Subscriber.Enable(user.Quests.QuestStateChanged, questState);
            TitleText.Set(quest.Name);
            InitTabs(user, CurrentState.TournamentUserRef);
        }

        /// <summary>
        /// Only tabs that implement ITournamentTabContext receive the reference; other tab contexts
        /// are left untouched.
        /// </summary>
        protected void InitTabs(UserReadGuard user, UserRef<QuestState> questStateRef)
        {
            if (questStateRef.IsNull)
            {
                return;
            }
            
            foreach (ITournamentTabContext tabContext in Tabs.OfType<ITournamentTabContext>())
            {
                tabContext.Set(user, questStateRef);
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (CurrentState == null || CurrentState.TournamentUserRef.IsNull)
            {
                return;
            }

            // Because this runs on every Refresh, each refresh returns the selection to TabToOpen.
            Tabs.Index = (int)CurrentState.TabToOpen;
            QuestState questState = CurrentState.TournamentUserRef.Get(user);
            Quest quest = user.Quests[questState.QuestId];

            if (quest == null)
            {
                return;
            }

            UserPointsExistance.Set(quest.TournamentUserPointsBonuses != null);
            AlliancePointsExistance.Set(quest.TournamentAlliancePointsBonuses != null);

            // Active only for a user who has an alliance and when either alliance point bonuses
            // exist or the alliance points-to-multiplier scale for this state is not null.
            AllianceMembersRankingActivity.Set(user.Alliance != null && user.Alliance.HasAlliance && (AlliancePointsExistance || TournamentHelper.GetAlliancePointsToBonusCoeffScale(quest, questState) != null));
        }

        /// <summary>
        /// Chooses the help texts by priority: a multiplier tournament wins over an alliance
        /// tournament, which wins over the statistic type. An alliance tournament with a multiplier
        /// therefore gets the multiplier texts.
        /// </summary>
        private void SetUpTournamentHelper(Quest quest)
        {
            // The helper's result is shifted by one before the cast, and the switch below matches
            // against that shifted value.
            TournamentStatsType type = (TournamentStatsType)(TournamentHelper.GetTournamentType(quest) + 1);
            // Either multiplier table, alliance or personal, marks the tournament as a multiplier
            // tournament.
            bool multiplierTournament = quest.TournamentAlliancePointsToBonusCoeff != null || quest.TournamentPointsToBonusCoeff != null;
            bool tournamentForAliances = quest.TournamentForAlliances;
            string titleText;
            string helpText;
            if (multiplierTournament)
            {
                titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-MultiplierTournament");
                helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-MultiplierTournament_shortPart");
            }
            else if (tournamentForAliances)
            {
                titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-AllianceTournament");
                helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-LeagueTournament_shortPart");
            }
            else
            {
                switch (type)
                {
                    case TournamentStatsType.PvP:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-pvpTournament");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-pvpTournament_shortPart");
                        break;
                    case TournamentStatsType.PvE:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-pveTrainedTournament");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-pveTrainedTournament_shortPart");
                        break;
                    case TournamentStatsType.ResourcesRobbed:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-resourcesRobbedTournament");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-resourcesRobbedTournament_shortPart");
                        break;
                    case TournamentStatsType.BuildingsFinished:
                    // Building and technology tournaments share the sector development texts.
                    case TournamentStatsType.TechnologiesFinished:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-sectorDevelopmentTournament");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-sectorDevelopmentTournament_shortPart");
                        break;
                    case TournamentStatsType.ExperienceGained:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-experienceGainedTournament");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-experienceGainedTournament_shortPart");
                        break;
                    case TournamentStatsType.TowerTroopsKilled:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-towerTroopsKilledTournament");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-towerTroopsKilledTournament_shortPart");
                        break;
                    case TournamentStatsType.TroopsTrained:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-troopsTrainedTournament");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-troopsTrainedTournament_shortPart");
                        break;
                    case TournamentStatsType.DynamicMinePvP:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-dynamicMinePvP");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-dynamicMinePvP_shortPart");
                        break;
                    case TournamentStatsType.DynamicMineResourcesCollected:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-dynamicMineResourcesCollected");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-dynamicMineResourcesCollected_shortPart");
                        break;
                    case TournamentStatsType.DragonMonsterKilled:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-dragonMonsterKilled");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-dragonMonsterKilled_shortPart");
                        break;
                    case TournamentStatsType.DragonAbilityFinished:
                        titleText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-dragonAbilityFinished");
                        helpText = Localizer.Instance.Localize("controls-formHelper-tournamentForm-dragonAbilityFinished_shortPart");
                        break;
                    // Any other type leaves both texts empty.
                    default:
                        titleText = string.Empty;
                        helpText = string.Empty;
                        break;
                }
            }
            // HelpText gets the short part and ExtraHelpText gets the title.
            HelpText.Set(helpText);
            ExtraHelpText.Set(titleText);            
        }

        /// <summary>
        /// Maps each Tab value to its context; the constructor calls it once per value.
        /// </summary>
        private IContext CreateContextByTab(Tab tab)
        {
            switch (tab)
            {
                case Tab.Description:
                    return GetDescriptionTab();
                case Tab.PersonalRating:
                    return GetPersonalRatingTab();
                case Tab.AllianceRating:
                    return GetAllianceRatingTab();
                case Tab.AllianceMembersRating:
                    return GetAllianceMemberRatingTab();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each of these virtual factories is called once, from the constructor.
        /// </summary>
        protected virtual IContext GetDescriptionTab()
        {
            return new TournamentInfoContext();
        }

        protected virtual IContext GetPersonalRatingTab()
        {
            return new TournamentPersonalRatingsContext();
        }

        protected virtual IContext GetAllianceRatingTab()
        {
            return new TournamentAllianceRatingsContext();
        }

        protected virtual IContext GetAllianceMemberRatingTab()
        {
            return new TournamentAllianceMembersRatingContext();
        }
    }
}
