/*
 * Modal popup over MilitarySessionChestLoyaltyContext reporting SessionChestLoyaltyPopup; its
 * AllowClose method sets the context's AllowClose flag to true and does nothing else.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitarySessionChestLoyaltyPopup : Popup<MilitarySessionChestLoyaltyContext> {
        public override PopupType Type { get { return PopupType.SessionChestLoyaltyPopup; } }

        public override bool IsModal { get { return true; } }

		public void AllowClose() {
			Context.AllowClose.Set(true);
		}
    }
}
