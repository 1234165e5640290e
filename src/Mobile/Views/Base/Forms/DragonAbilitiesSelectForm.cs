/*
 * Form bound to DragonAbilitiesSelectContext that only reports FormType.DragonAbilitiesSelectForm;
 * all other behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;

namespace Assets.Mobile.Views.Base.Forms
{
    public class DragonAbilitiesSelectForm : Form<DragonAbilitiesSelectContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.DragonAbilitiesSelectForm; }
        }

        #endregion
    }
}
