/*
 * Form bound to AggressivePacksFormContext that only reports FormType.AggressivePacksForm; all
 * other behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AggressivePacksForm : Form<AggressivePacksFormContext>
    {
        #region Form implementation


        public override FormType Type
        {
            get { return FormType.AggressivePacksForm; }
        }

        #endregion
    }
}
