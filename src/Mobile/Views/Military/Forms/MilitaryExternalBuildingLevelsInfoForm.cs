/*
 * Form view bound to MilitaryExternalBuildingLevelsInfoContext; it only reports
 * FormType.ExternalBuildingLevelsInfoForm and inherits all other behavior from Form.
 */
using Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryExternalBuildingLevelsInfoForm : Core.Views.Base.Common.Form<MilitaryExternalBuildingLevelsInfoContext>
    {
        public override Core.ViewModel.FormType Type
        {
            get { return Core.ViewModel.FormType.ExternalBuildingLevelsInfoForm; }
        }
    }
}
