/*
 * Form bound to DragonInfoContext that only reports FormType.DragonInfoForm; all other behaviour
 * is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;

namespace Assets.Mobile.Views.Base.Forms
{
    public class DragonInfoForm : Form<DragonInfoContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.DragonInfoForm; }
        }

        #endregion
    }
}
