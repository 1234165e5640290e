/*
 * Binds the sector map menu view to GlobalMapSectorMenuContext and reports
 * PopupType.GlobalMapSectorMenuPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Mobile.Views.Base.Popups.GlobalMap
{
    public class GlobalMapSectorMenuPopup : Popup<GlobalMapSectorMenuContext>
    {
        public override PopupType Type
        {
            get{ return PopupType.GlobalMapSectorMenuPopup;}
        }
    }
}
