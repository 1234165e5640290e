/*
 * Binds the location map menu view to GlobalMapLocationMenuContext and reports
 * PopupType.GlobalMapLocationMenuPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Mobile.Views.Base.Popups.GlobalMap
{
    public class GlobalMapLocationMenuPopup : Popup<GlobalMapLocationMenuContext>
    {
        public override PopupType Type
        {
            get{ return PopupType.GlobalMapLocationMenuPopup;}
        }
    }
}
