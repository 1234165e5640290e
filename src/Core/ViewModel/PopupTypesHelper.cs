/*
 * Holds a fixed group of popup types for shared use.
 */
namespace Assets.Core.ViewModel
{
    public static class PopupTypesHelper
    {
        /// <summary>
        /// Eight PopupType values whose names mark them as global map popups; the order of entries
        /// has no effect in the code shown here.
        /// </summary>
        public static readonly PopupType[] GlobalMapPopupTypes = new PopupType[]
                                                                     {
                                                                         PopupType.GlobalMapDynamicLocationMenuPopup,
                                                                         PopupType.GlobalMapRaidLocationMenuPopup,
                                                                         PopupType.GlobalMapAllianceCityPlacePopup,
                                                                         PopupType.GlobalMapLocationMenuPopup,
                                                                         PopupType.GlobalMapAllianceCityMenuPopup,
                                                                         PopupType.GlobalMapSectorMenuPopup,
                                                                         PopupType.GlobalMapTowerMenuPopup,
                                                                         PopupType.GlobalMapUnitMenuPopup
                                                                     };
    }
}
