/*
 * Binds the raid-location map menu view to GlobalMapRaidLocationMenuContext and reports
 * PopupType.GlobalMapRaidLocationMenuPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Mobile.Views.Base.Popups.GlobalMap
{
    public class GlobalMapRaidLocationMenuPopup : Popup<GlobalMapRaidLocationMenuContext>
    {
        public override PopupType Type
        {
            get{ return PopupType.GlobalMapRaidLocationMenuPopup;}
        }
    }
}
