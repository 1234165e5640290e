/*
 * Hosts the received-gifts tab and the gifts-for-friends tab, and keeps the income tab title
 * showing how many free gifts were received. Only on the first refresh does it choose the starting
 * tab: received gifts if any exist, otherwise the friends tab. Later refreshes leave the tab index
 * alone. ShowTab follows this context being enabled or disabled.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
    public class ViralityGiftsTabContext : RefreshableContext
    {
        bool _initialized;

        /// <summary>
        /// The values serve as indices into Tabs. Their order matches the order of the tab contexts
        /// passed to TabsContext in the constructor.
        /// </summary>
        public enum Tab
        {
            GivenGifts,
            GiftsForFriends,
        }

        public readonly BoolProperty ShowTab = new BoolProperty();
        public readonly StringProperty IncomeTabTitle = new StringProperty();

        public readonly TabsContext Tabs;

        public ViralityGiftsTabContext()
        {
            Tabs = new TabsContext(new ViralityGivenGiftsTabContext(), new ViralityGiftsForFriendsContext());
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var freeGiftsAvailable = user.Stats.FreeGifts != null && user.Stats.FreeGifts.Gifts != null && user.Stats.FreeGifts.Gifts.Count > 0;
            UpdateTabIndex(freeGiftsAvailable);

            string tabTitle = Localizer.Instance.Localize("forms-viralityForm-incomeGifts");
            if (freeGiftsAvailable)
                tabTitle = string.Format("{1} ({0})", user.Stats.FreeGifts.Gifts.Count, tabTitle);

            IncomeTabTitle.Set(tabTitle);
        }

        void UpdateTabIndex(bool hasFreeGifts)
        {
            // The _initialized flag stops the tab index from being reset once it has been chosen.
            if (_initialized)
                return;

            _initialized = true;
            Tabs.Index = hasFreeGifts ? (int)Tab.GivenGifts : (int)Tab.GiftsForFriends;
        }

        protected override void OnEnabled()
        {
            ShowTab.Set(true);
        }

        protected override void OnDisabled()
        {
            ShowTab.Set(false);
        }

        public void OnSendInvites()
        {
            new SendFacebookInvitesCmd().Execute();
        }
    }
}
