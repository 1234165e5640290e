/*
 * Binds the unit map menu view to GlobalMapUnitMenuContext and reports
 * PopupType.GlobalMapUnitMenuPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Mobile.Views.Base.Popups.GlobalMap
{
    public class GlobalMapUnitMenuPopup : Popup<GlobalMapUnitMenuContext>
    {
        public override PopupType Type
        {
            get{ return PopupType.GlobalMapUnitMenuPopup;}
        }
    }
}
