/*
 * Binds the construction-workers popup view to ConstructionWorkerPopupContext and reports
 * PopupType.ConstructionWorkerPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ConstructionWorkersPopup : Popup<ConstructionWorkerPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ConstructionWorkerPopup; }
        }
    }
}
