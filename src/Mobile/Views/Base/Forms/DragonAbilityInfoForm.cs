/*
 * Form bound to DragonAbilityInfoContext that only reports FormType.DragonAbilityInfoForm; all
 * other behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;

namespace Assets.Mobile.Views.Base.Forms
{
    public class DragonAbilityInfoForm : Form<DragonAbilityInfoContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.DragonAbilityInfoForm; }
        }

        #endregion
    }
}
