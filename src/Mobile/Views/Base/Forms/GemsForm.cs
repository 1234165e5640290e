/*
 * Form bound to GemsFormContext that only reports FormType.GemsForm; all other behaviour is
 * inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Gems;

namespace Assets.Mobile.Views.Base.Forms
{
    public class GemsForm : Form<GemsFormContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.GemsForm; }
        }

        #endregion
    }
}
