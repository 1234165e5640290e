/*
 * Alliance help popup over ReinforcementAllianceHelpPopupContext; it only reports
 * PopupType.ReinforcementAllianceHelpPopup and inherits everything else from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.AllianceHelp;

namespace Assets.Mobile.Views.Base.Popups.AllianceHelp
{
    using ViewModel = Assets.Core.ViewModel;

    public class ReinforcementAllianceHelpPopup : Popup<ReinforcementAllianceHelpPopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.ReinforcementAllianceHelpPopup; } }
    }
}
