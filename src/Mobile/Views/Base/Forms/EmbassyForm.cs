/*
 * Form bound to EmbassyContext that only reports FormType.EmbassyForm; all other behaviour is
 * inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;

namespace Assets.Mobile.Views.Base.Forms
{
    public class EmbassyForm : Form<EmbassyContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.EmbassyForm; }
        }

        #endregion
    }
}
