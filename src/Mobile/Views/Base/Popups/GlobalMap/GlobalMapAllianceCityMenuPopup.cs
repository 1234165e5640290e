/*
 * Binds the alliance-city map menu view to GlobalMapAllianceCityMenuContext and reports
 * PopupType.GlobalMapAllianceCityMenuPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Mobile.Views.Base.Popups.GlobalMap
{
    public class GlobalMapAllianceCityMenuPopup : Popup<GlobalMapAllianceCityMenuContext>
    {
        public override PopupType Type
        {
            get{ return PopupType.GlobalMapAllianceCityMenuPopup;}
        }
    }
}
