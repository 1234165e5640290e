/*
 * Hosts a form with two tabs, VIP info and daily loyalty, and keeps at most one child context
 * enabled through _currentTab. Initialize sets the title and records whether loyalty is enabled.
 * Refresh checks for static data, falls back to the VIP tab when loyalty is disabled, and sets
 * TabIndex. While the form is enabled, a change to TabIndex runs TabIndexOnChange. That method
 * disables the old child, updates the help and title texts, writes the tab back into the state and
 * enables the new child.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.DailyLoyalty;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.VipStatus
{
    public class VipStatusContext : FormContext<VipStatusContext.State>
    {
        public class State
        {
            public Tab TabToOpen;
        }

        public enum Tab
        {
            /// <summary>
            /// The numeric values double as the TabIndex ints and are cast in both directions.
            /// </summary>
            Vip = 0,
            DailyLoyalty = 1
        }

        public readonly BoolProperty DailyLoyaltyEnabled = new BoolProperty();
        /// <summary>
        /// Starts at -1, which matches no tab, so the first Refresh always sets a real index.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty(-1);
        public readonly VipInfoControlContext VipInfoControl = new VipInfoControlContext();
        public readonly DailyLoyaltyControlContext DailyLoyaltyInfoControl = new DailyLoyaltyControlContext();

        private IContext _currentTab;

        public VipStatusContext()
        {
        
        }

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-vipStatus-headerTitle");

            DailyLoyaltyEnabled.Set(user.LoyalityProgram.Enabled);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Throws only while the app model is active and no static data is loaded. The VIP tab
            // reads StaticData.Current when it refreshes.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new InvalidOperationException("Cannot init VipStatus without StaticData");
            }

            CheckEmptyState();

            // A request for the loyalty tab while loyalty is disabled is rewritten to the VIP tab
            // in the state itself.
            if (DailyLoyaltyEnabled.Value == false && CurrentState.TabToOpen == Tab.DailyLoyalty)
            {
                CurrentState.TabToOpen = Tab.Vip;
            }

            var index = (int)CurrentState.TabToOpen;

            // When the index already matches, Set is not called and the current tab stays as it
            // is.
            if (index != TabIndex)
            {
                TabIndex.Set(index);
            }
        }

        protected override void OnEnabled()
        {
            // The handler is attached only while the form is enabled, so tab swaps happen only in
            // that window.
            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnChange;
        }

        /// <summary>
        /// Only the selected tab is forwarded the call. The other child stays disabled.
        /// </summary>
        protected override void EnableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }
        }

        private void TabIndexOnChange()
        {
            // The previous tab is disabled before any new one is chosen, so both children are
            // never enabled together.
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }

            var tabIndex = (Tab)TabIndex.Value;

            if (tabIndex == Tab.DailyLoyalty)
            {
                // Opening the loyalty tab sets a flag on the main scene manager's context.
                // Switching back to the VIP tab does not reset it.
                AppViewModel<MainSceneManager>.Impl.Context.LoyaltyTabOpened.Set(true);
            }

            // Writes the tab back into the state so a later Refresh computes the same index and
            // does not switch tabs.
            CurrentState.TabToOpen = tabIndex;

            switch (tabIndex)
            {
                case Tab.Vip:
                {
                    HelpText.Set("controls-wizardPopup-vipIntro");
                    TitleText.SetLocalizedValue("forms-vipStatus-headerTitle");
                    _currentTab = VipInfoControl;
                    break;
                }
                case Tab.DailyLoyalty:
                {
                    HelpText.Set("controls-wizardPopup-loyaltyIntro");
                    TitleText.SetLocalizedValue("forms-dailyLoyalty-headerTitle");
                    _currentTab = DailyLoyaltyInfoControl;
                    break;
                }
                default:
                {
                    // An index matching no Tab member throws here. The previous tab has already
                    // been disabled, and _currentTab still refers to it.
                    throw new InvalidOperationException("Tab " + tabIndex + " is not exists");
                }
            }

            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }
    }
}
