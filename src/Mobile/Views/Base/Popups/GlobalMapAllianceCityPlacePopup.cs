/*
 * Binds the alliance-city placement popup view to GlobalMapAllianceCityPlacePopupContext and
 * reports PopupType.GlobalMapAllianceCityPlacePopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class GlobalMapAllianceCityPlacePopup : Popup<GlobalMapAllianceCityPlacePopupContext>
    {
        public override PopupType Type
        {
            get{ return PopupType.GlobalMapAllianceCityPlacePopup;}
        }
    }
}
