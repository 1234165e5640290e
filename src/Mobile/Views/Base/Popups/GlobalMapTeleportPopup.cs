/*
 * Binds the map teleport popup view to GlobalMapTeleportPopupContext and reports
 * PopupType.GlobalMapTeleportPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class GlobalMapTeleportPopup : Popup<GlobalMapTeleportPopupContext>
    {
        public override PopupType Type
        {
            get{ return PopupType.GlobalMapTeleportPopup;}
        }
    }
}
