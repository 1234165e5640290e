/*
 * Declares the global map sector menu popup for MilitaryGlobalMapSectorMenuContext; Type always
 * returns the fixed value PopupType.GlobalMapSectorMenuPopup.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Military.Popups.GlobalMap;

namespace Assets.Mobile.Views.Military.Popups.GlobalMap
{
    public class MIlitaryGlobalMapSectorMenuPopup : Popup<MilitaryGlobalMapSectorMenuContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GlobalMapSectorMenuPopup; }
        }
    }
}
