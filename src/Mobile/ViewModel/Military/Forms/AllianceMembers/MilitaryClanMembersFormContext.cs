/*
 * View model for an alliance members form that shows one of three tabs at a time: members, join
 * requests or invitations. The form state carries the alliance id to show. Initialize and Refresh
 * compare that id with the user's own alliance, and for any other alliance they force the tab
 * index back to Members. A tab index change disables the previous tab, picks the new one, hands
 * the members tab the alliance id and ownership flag, and enables it. Enabling and disabling the
 * form is forwarded only to whichever tab is current.
 */
using System.ComponentModel;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Members;

namespace Assets.Mobile.ViewModel.Military.Forms.AllianceMembers
{
    public class MilitaryClanMembersFormContext : FormContext<MilitaryClanMembersFormContext.State>
    {
        public enum Tabs
        {
            Members,
            Requests,
            Invited,
        }

        public readonly MilitaryClanMembersContext Members = new MilitaryClanMembersContext();
        public readonly AllianceRequestsContext PlayersRequests = new AllianceRequestsContext();
        public readonly AllianceInvitesContext InvitedPlayers = new AllianceInvitesContext();

        public readonly BoolProperty IsYourAlliance = new BoolProperty();

        /// <summary>
        /// The value is cast to Tabs in declaration order (0 members, 1 requests, 2 invited); any
        /// other value makes OnTabChanged throw.
        /// </summary>
        private readonly IntProperty TabIndex = new IntProperty();

        /// <summary>
        /// Stays null until OnTabChanged first runs, which is why EnableChildren and
        /// DisableChildren guard against null.
        /// </summary>
        private IContext _currentTab;

        public MilitaryClanMembersFormContext()
        {
        }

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

        protected override void OnDisabled()
        {
            // Leaving the form puts the members dropdown back on its first entry.
            Members.DropDownIndex = 0;
        }

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-allianceMembers-headerTitle");
            UpdateIsYourAlliance(user);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            TabIndex.OnChange += OnTabChanged;
            // A change to the user's alliance triggers a refresh, so ownership and the current tab
            // are re-evaluated.
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            UpdateIsYourAlliance(user);
            // Re-running tab selection even when the index is unchanged pushes the current
            // alliance id and ownership flag into the members tab.
            OnTabChanged();
        }

        private void OnTabChanged()
        {
            // The old tab is disabled before the switch, so at most one tab is enabled at a time.
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }

            switch ((Tabs)TabIndex.Value)
            {
                case Tabs.Members:
                    Members.SetAllianceId(CurrentState.AllianceId);
                    Members.SetIfClanIsYour(IsYourAlliance);
                    _currentTab = Members;
                    break;
                case Tabs.Requests:
                    _currentTab = PlayersRequests;
                    break;
                case Tabs.Invited:
                    _currentTab = InvitedPlayers;
                    break;
                default:
                    throw new InvalidEnumArgumentException("There is no tab with index " + TabIndex.Value);
            }

            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }

        private void UpdateIsYourAlliance(UserReadGuard user)
        {
            // A null id gives false, as does a user with no alliance; for example, state id 5 with
            // the user in alliance 5 gives true.
            IsYourAlliance.Set(CurrentState.AllianceId != null && user.Alliance.HasAlliance && CurrentState.AllianceId == user.Alliance.Id);

            // For another alliance only the members tab is reachable, so the index is reset; once
            // subscribed, the OnChange handler then reselects the tab.
            if (!IsYourAlliance)
            {
                TabIndex.Set((int)Tabs.Members);
            }
        }

        public class State
        {
            public long? AllianceId;
        }
    }
}
