/*
 * Alliance help popup over AttackAllianceHelpPopupContext; it only reports
 * PopupType.AttackAllianceHelpPopup and inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.AllianceHelp;

namespace Assets.Mobile.Views.Base.Popups.AllianceHelp
{
    using ViewModel = Assets.Core.ViewModel;

    public class AttackAllianceHelpPopup : Popup<AttackAllianceHelpPopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AttackAllianceHelpPopup; } }
    }
}
