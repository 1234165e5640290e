/*
 * Alliance help popup over ResourcesAllianceHelpPopupContext; it only reports
 * PopupType.ResourcesAllianceHelpPopup and inherits everything else from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.AllianceHelp;

namespace Assets.Mobile.Views.Base.Popups.AllianceHelp
{
    using ViewModel = Assets.Core.ViewModel;

    public class ResourcesAllianceHelpPopup : Popup<ResourcesAllianceHelpPopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.ResourcesAllianceHelpPopup; } }
    }
}
