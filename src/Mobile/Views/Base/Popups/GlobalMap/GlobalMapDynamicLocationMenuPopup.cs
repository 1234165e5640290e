/*
 * Binds the dynamic-location map menu view to GlobalMapDynamicLocationMenuContext and reports
 * PopupType.GlobalMapDynamicLocationMenuPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Mobile.Views.Base.Popups.GlobalMap
{
    public class GlobalMapDynamicLocationMenuPopup : Popup<GlobalMapDynamicLocationMenuContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GlobalMapDynamicLocationMenuPopup; }
        }
    }
}
