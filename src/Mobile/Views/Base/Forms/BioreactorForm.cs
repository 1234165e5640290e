/*
 * Form bound to BioreactorContext that only reports FormType.BioreactorForm; all other behaviour
 * is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Bioreactor;

namespace Assets.Mobile.Views.Base.Forms
{
    public class BioreactorForm : Form<BioreactorContext>
    {
        #region Form impremetation

        public override FormType Type
        {
            get { return FormType.BioreactorForm; }
        }

        #endregion
    }
}
