/*
 * Runs a tabbed clan introduction popup. TabIndex selects one of the six clan sections, and each
 * change is mapped to a banner name through an event handler. The handler is attached in OnEnabled
 * and removed in OnDisabled. The arrow handlers step through Overview to Support and wrap around
 * at both ends.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitaryIntroductionClanContext : PopupContextRefreshable
    {
        public enum ClanFunctional
        {
            Overview = 0,
            ClanWarfare = 1,
            Events = 2,
            BlackSites = 3,
            AllianceHq = 4,
            Support = 5,
            /// <summary>
            /// None is never reached by the arrow handlers; if TabIndex holds it,
            /// GetBannerNameByTabIndex throws.
            /// </summary>
            None=6
        }

        public readonly IntProperty TabIndex = new IntProperty();

        public readonly StringProperty BannerName = new StringProperty();

        public readonly StringProperty SupportText2 = new StringProperty();

        public readonly StringProperty SupportText3 = new StringProperty();

        protected override void OnEnabled()
        {
            // The two support texts are localized once on enable, not on each tab change.
            SupportText2.Set(Localizer.Instance.Localize("popup-introductionClan-tabSupport-text2"));
            SupportText3.Set(Localizer.Instance.Localize("popup-introductionClan-tabSupport-text3"));
            // Subscribing here and unsubscribing in OnDisabled keeps each enable-disable cycle to
            // a single handler.
            TabIndex.OnChange += TabChanged;
            // Sets the banner for the initial tab directly, since no change event fires for it.
            BannerName.Set(GetBannerNameByTabIndex());
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabChanged;
        }

        private void TabChanged()
        {
            BannerName.Set(GetBannerNameByTabIndex());
        }

        private string GetBannerNameByTabIndex()
        {
            switch ((ClanFunctional) TabIndex.Value)
            {
                    case ClanFunctional.Overview:
                    return "community";
                    case ClanFunctional.ClanWarfare:
                    return "clanwarfare";
                    case ClanFunctional.Events:
                    return "clanachievements";
                    case ClanFunctional.BlackSites:
                    return "blacksites";
                    case ClanFunctional.AllianceHq:
                    return "alliancehq";
                    case ClanFunctional.Support:
                    return "clanhelp";
            }
            // Reached for None or any value outside 0 to 5.
            throw new System.ArgumentOutOfRangeException("TabIndex", TabIndex, null);
        }

        public void OnArrowRightClick()
        {
            // Wraps forward, e.g. 5 goes to 0 while 2 goes to 3.
            if (TabIndex.Value == (int) ClanFunctional.Support)
                TabIndex.Set((int) ClanFunctional.Overview);
            else
                TabIndex.Set(TabIndex + 1);
        }

        public void OnArrowLeftClick()
        {
            // Wraps backward, e.g. 0 goes to 5 while 3 goes to 2.
            if (TabIndex.Value == (int) ClanFunctional.Overview)
                TabIndex.Set((int) ClanFunctional.Support);
            else
                TabIndex.Set(TabIndex - 1);
        }
    }
}
