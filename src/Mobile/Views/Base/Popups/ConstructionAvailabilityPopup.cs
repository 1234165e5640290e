/*
 * Binds the construction-availability popup view to ConstructionAvailabilityContext and reports
 * PopupType.ConstructionAvailabilityPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ConstructionAvailabilityPopup : Popup<ConstructionAvailabilityContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ConstructionAvailabilityPopup; }
        }
    }
}
