/*
 * Form view for MilitaryExternalBuildingFormContext whose only own behavior is reporting
 * FormType.ExternalBuildingForm; everything else comes from Form.
 */
using Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryExternalBuildingForm : Core.Views.Base.Common.Form<MilitaryExternalBuildingFormContext>
    {
        public override Core.ViewModel.FormType Type
        {
            get { return Core.ViewModel.FormType.ExternalBuildingForm; }
        }
    }
}
