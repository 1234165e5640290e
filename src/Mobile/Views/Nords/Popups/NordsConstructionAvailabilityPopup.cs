/*
 * Popup bound to a NordsConstructionAvailabilityContext that only identifies itself as the
 * construction availability popup type.
 */
using Assets.Mobile.ViewModel.Nords.Popups;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Nords.Popups
{
    internal class NordsConstructionAvailabilityPopup : Popup<NordsConstructionAvailabilityContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ConstructionAvailabilityPopup; }
        }
    }
}
