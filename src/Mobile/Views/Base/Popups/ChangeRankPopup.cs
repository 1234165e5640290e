/*
 * Popup view over ChangeRankContext; it only reports PopupType.ChangeRankPopup and inherits the
 * rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class ChangeRankPopup : Popup<ChangeRankContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.ChangeRankPopup; } }
    }
}
