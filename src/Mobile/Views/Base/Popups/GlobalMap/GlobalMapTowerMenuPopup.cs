/*
 * Binds the tower map menu view to GlobalMapTowerMenuContext and reports
 * PopupType.GlobalMapTowerMenuPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Mobile.Views.Base.Popups.GlobalMap
{
    public class GlobalMapTowerMenuPopup : Popup<GlobalMapTowerMenuContext>
    {
        public override PopupType Type
        {
            get{ return PopupType.GlobalMapTowerMenuPopup;}
        }
    }
}
