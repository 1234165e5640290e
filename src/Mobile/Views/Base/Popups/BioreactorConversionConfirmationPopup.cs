/*
 * Modal popup bound to MiniBankPurchaseConfirmationContext; it reports
 * PopupType.BioreactorConversionConfirmationPopup and inherits every other behaviour from the
 * Popup base.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class BioreactorConversionConfirmationPopup : Popup<MiniBankPurchaseConfirmationContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.BioreactorConversionConfirmationPopup; } }

        public override bool IsModal { get { return true; } }
    }
}
