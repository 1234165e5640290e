/*
 * Popup view bound to GlobalMapExternalBuildingMenuContext whose only addition to the Popup base
 * is reporting its type as GlobalMapExternalBuildingMenuPopup.
 */
namespace Assets.Mobile.Views.Base.Popups.GlobalMap
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;

    public class GlobalMapExternalBuildingMenuPopup : Popup<GlobalMapExternalBuildingMenuContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GlobalMapExternalBuildingMenuPopup; }
        }
    }
}
