/*
 * Declares the missing-screws popup for MilitaryMissingScrewsPopupContext; its Type property
 * always reports PopupType.MissingScrewsPopup, a fixed value.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Military.Popups.ExternalBuildings;

namespace Assets.Mobile.Views.Military.Popups.ExternalBuildings
{
    public class MilitaryMissingScrewsPopup : Popup<MilitaryMissingScrewsPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.MissingScrewsPopup; }
        }
    }
}
