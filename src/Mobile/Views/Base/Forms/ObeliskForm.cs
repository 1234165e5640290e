/*
 * Internal form bound to ObeliskContext that only reports FormType.ObeliskForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Obelisk;

namespace Assets.Mobile.Views.Base.Forms
{
    internal class ObeliskForm : Form<ObeliskContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.ObeliskForm; }
        }

        #endregion
    }
}
