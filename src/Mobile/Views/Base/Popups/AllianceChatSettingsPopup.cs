/*
 * Popup view over AllianceChatSettingsContext; it only reports PopupType.AllianceChatSettingsPopup
 * and inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AllianceChatSettingsPopup : Popup<AllianceChatSettingsContext>
    {
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AllianceChatSettingsPopup; } }
    }
}
