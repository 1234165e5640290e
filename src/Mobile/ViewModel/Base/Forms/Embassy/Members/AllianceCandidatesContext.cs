/*
 * Runs the candidates form, which has two tabs: join requests and sent invites. Only the active
 * tab's child context is enabled. TabIndex is the bound selector, and its change handler records
 * the tab in the form state, disables the previous tab and enables the new one. Refresh restores
 * the tab from the state, and the form's enable and disable hooks pass through only to the current
 * tab.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceCandidatesContext : FormContext<AllianceCandidatesContext.State>
    {
        public enum Tab
        {
            Requests,
            Invites
        }

        /// <summary>
        /// Null until the first tab switch, which is why each use is guarded.
        /// </summary>
        private IContext _currentTab;

        public readonly StringProperty RequestsTabName = new StringProperty();
        public readonly StringProperty InvitesTabName = new StringProperty();
        public readonly AllianceRequestsContext Requests = new AllianceRequestsContext();
        public readonly AllianceInvitesContext Invites = new AllianceInvitesContext();
        public readonly IntProperty TabIndex = new IntProperty();
        
        protected override void Initialize(UserReadGuard user)
        {
            CheckEmptyState();

            TabIndex.OnChange += TabIndexOnChange;

            TitleText.SetLocalizedValue("forms-candidates-headerTitle");
            RequestsTabName.SetLocalizedValue("forms-candidates-requestsTabName");
            InvitesTabName.SetLocalizedValue("forms-candidates-invitesTabName");

            if (!AppModel.IsActive)
                MarkAsDirty();
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Without static data the form cannot be built while the app is active, so this fails
            // fast.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new InvalidOperationException("Cannot init AllianceCandidates without StaticData");

            CheckEmptyState();

            int tabIndex = (int)CurrentState.TabToOpen;
            // When the stored tab already matches, the handler is called directly so the current
            // tab is still re-enabled on refresh.
            if (tabIndex != TabIndex)
                TabIndex.Set(tabIndex);
            else
                TabIndexOnChange();
        }

        private void TabIndexOnChange()
        {
            // Tab values follow the enum's order, where 0 is Requests and 1 is Invites. Any other
            // index throws below.
            var tab = (Tab)TabIndex.Value;
            CurrentState.TabToOpen = tab;

            if (_currentTab != null)
                _currentTab.Disable();

            switch (tab)
            {
                case Tab.Requests:
                    _currentTab = Requests;
                    break;
                case Tab.Invites:
                    _currentTab = Invites;
                    break;
                default:
                    throw new InvalidOperationException("Tab doesn't exists");
            }

            if (_currentTab != null)
                _currentTab.Enable();
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
                _currentTab.Enable();
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
                _currentTab.Disable();
        }

        #region Nested type: State

        public class State
        {
            /// <summary>
            /// Defaults to Requests, the enum's first value.
            /// </summary>
            public Tab TabToOpen;
        }
        #endregion
    }
}
