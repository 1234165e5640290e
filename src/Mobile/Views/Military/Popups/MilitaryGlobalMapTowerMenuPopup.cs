/*
 * Declares a popup bound to MilitaryGlobalMapTowerMenuContext whose Type property always reports
 * PopupType.GlobalMapTowerMenuPopup to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups.GlobalMap;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryGlobalMapTowerMenuPopup : Popup<MilitaryGlobalMapTowerMenuContext> {
        public override PopupType Type { get { return PopupType.GlobalMapTowerMenuPopup; } }
    }
}
