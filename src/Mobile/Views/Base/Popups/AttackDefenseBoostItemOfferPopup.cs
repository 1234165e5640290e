/*
 * Modal popup over AttackDefenseBoostItemOfferPopupContext; it reports
 * PopupType.AttackDefenseBoostItemOfferPopup and inherits every other behaviour from the Popup
 * base class.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AttackDefenseBoostItemOfferPopup : Popup<AttackDefenseBoostItemOfferPopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AttackDefenseBoostItemOfferPopup; } }

        public override bool IsModal { get { return true; } }
    }
}
