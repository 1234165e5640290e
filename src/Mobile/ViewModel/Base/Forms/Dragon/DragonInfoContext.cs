/*
 * The dragon form: it hosts the info, battle and abilities-tree tabs in a TabsContext and owns the
 * animation context shared with the battle tab. It keeps the help text, dragon visibility and tab
 * badges in step with the selected tab. The tab to show comes from State.TabToOpen, which is
 * applied on the first Refresh after each enable and written back on disable, so reopening returns
 * to the last tab. Normalized ticks run the same dragon refresh check as the battle tab, guarded
 * by a separate sent flag, and update the badges.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Dragon.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    public class DragonInfoContext : FormContext<DragonInfoContext.State>
    {
        #region State

        public class State
        {
            #region PublicData

            public Tab TabToOpen;

            #endregion


            #region Builders

            /// <summary>
            /// Without an argument the form opens on Info.
            /// </summary>
            public State() : this(Tab.Info) { }

            public State(Tab tabToOpen)
            {
                TabToOpen = tabToOpen;
            }

            #endregion
        }

        public enum Tab
        {
            Info,
            Battle,
            AbilitiesTree
        }

        #endregion

        #region PublicData

        /// <summary>
        /// Badge values such as this one are updated together by UpdateTabIndicators.
        /// </summary>
        public readonly BoolProperty CanResearchAbilityNow = new BoolProperty();

        public readonly BoolProperty CanActivateDragon = new BoolProperty();

        public readonly BoolProperty HasEnergyForBattle = new BoolProperty();

        /// <summary>
        /// The only instance; GetTabContext passes it to the battle tab.
        /// </summary>
        public readonly DragonInfoAnimationContext AnimationContext = new DragonInfoAnimationContext();
        public TabsContext Tabs;
        #endregion


        /// <summary>
        /// Raised in OnEnabled so the next Refresh applies the saved tab just once.
        /// </summary>
        private bool _dirtyTab;
        /// <summary>
        /// Separate from the battle tab's own date, which is passed to the same helper.
        /// </summary>
        private DateTime _currentDate;
        private bool _isHitsOrDragonRefreshSent;

        #region Builders

        public DragonInfoContext()
        {
            // One context per enum value in declaration order, so a tab index equals the int value
            // of its Tab. A new Tab value needs a case in both GetTabContext and GetHelpText.
            var tabValues = (Tab[]) Enum.GetValues(typeof (Tab));
            var tabs = new IContext[tabValues.Length];
            for (var i = 0; i < tabValues.Length; i++)
                tabs[i] = GetTabContext(tabValues[i]);

            Tabs = new TabsContext(tabs);
        }

        #endregion


        #region Override

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.Set((string) StaticData.GetObjectType(SceneObjectTypeId.Dragon).Name);

            CheckEmptyState();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Dragon.OnChanged);
            // Listens for dragon changes and for ticks at all times, unlike the battle tab.
            Subscriber.EnableOnNormalized(user);
        }

        protected override void OnEnabled()
        {
            _dirtyTab = true;

            // The handler is removed in OnDisabled, so each enable adds it only once.
            Tabs.OnTabIndexChange += OnTabChange;
        }

        protected override void OnDisabled()
        {
            // Saves the current tab for the next opening.
            CurrentState.TabToOpen = (Tab) Tabs.Index;

            Tabs.OnTabIndexChange -= OnTabChange;
        }

        protected override void Refresh(UserReadGuard user)
        {
            CheckEmptyState();

            if (_dirtyTab)
            {
                Tabs.Index = (int) CurrentState.TabToOpen;
                _dirtyTab = false;
            }

            // Runs on every refresh, not only on a tab switch, so help text and badges follow
            // model changes.
            OnTabChange(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // The base refresh runs before the dragon refresh check.
            base.RefreshOnNormalized(user);

            DragonHelpers.CheckAndExecuteDragonRefreshing(user, ref _currentDate, ExecuteHitsRefreshing);

            UpdateTabIndicators(user);
        }

        #endregion


        #region Methods

        public void ExecuteHitsRefreshing()
        {
            if (_isHitsOrDragonRefreshSent)
                return;

            var dragonMonsterRefreshCmd = new DragonRefreshMonsterCmd();
            dragonMonsterRefreshCmd.IfFinished(() =>
                                               {
                                                   _isHitsOrDragonRefreshSent = false;
                                                   MarkAsDirtyAndResubscribe();
                                               }).Execute();

            _isHitsOrDragonRefreshSent = true;
        }

        private void UpdateTabIndicators(UserReadGuard user)
        {
            CanResearchAbilityNow.Set(user.Dragon.CanResearchAbilityNow());
            // Activation is offered only to an inactive dragon with at least one selected ability.
            CanActivateDragon.Set(!user.Dragon.IsActive() && user.Dragon.SelectedAbilities.Any());
            HasEnergyForBattle.Set(user.Dragon.HasBattle());
        }

        private void OnTabChange(UserReadGuard user)
        {
            var selectedTab = (Tab) Tabs.Index;
            HelpText.Set(GetHelpText(selectedTab));

            //Юнит изначально есть величиной в полэкрана. У него есть анимация смерти. потребовалось скрывать его целиков
            //чтобы по открытию таба он не проигрывал анимацию и не состоял из 1 треуголника и нескольких квадратов.
            AnimationContext.ShowDragon.Set(selectedTab != Tab.Battle);

            // Only the Info tab sets the dragon's animation state.
            if (selectedTab == Tab.Info)
                AnimationContext.SetDragonAnimationState(user);
            
            UpdateTabIndicators(user);
        }
        /// <summary>
        /// Handler for OnTabIndexChange, which supplies no user, so it opens its own read guard.
        /// </summary>
        private void OnTabChange()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
                OnTabChange(user);
        }

        private IContext GetTabContext(Tab tab)
        {
            switch (tab)
            {
                case Tab.Info:
                    return new DragonInfoTabContext();
                case Tab.Battle:
                    return new DragonBattleContext(AnimationContext);
                case Tab.AbilitiesTree:
                    return new DragonAbilitiesTreeContext();
                default:
                    // An unknown tab puts a null context into Tabs.
                    return null;
            }
        }

        private string GetHelpText(Tab tabToOpen)
        {
            switch (tabToOpen)
            {
                case Tab.Info:
                    return "forms-dragonInfo-infoTabHelp";
                case Tab.Battle:
                    return "forms-dragonInfo-battleTabHelp";
                case Tab.AbilitiesTree:
                    return "forms-dragonInfo-treeTabHelp";
                default:
                    // An unknown tab throws, unlike GetTabContext.
                    throw new ArgumentOutOfRangeException("tabToOpen");
            }
        }

        #endregion
    }
}
