/*
 * Form bound to AggressivePackFormContext that only reports FormType.AggressivePackItemsForm; all
 * other behaviour comes from the generic Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AggressivePackItemsForm : Form<AggressivePackFormContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AggressivePackItemsForm; }
        }

        #endregion
    }
}
