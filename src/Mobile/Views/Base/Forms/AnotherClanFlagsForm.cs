/*
 * Form bound to AnotherClanFlagsContext that only reports FormType.AnotherClanFlagsForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AnotherClanFlags;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AnotherClanFlagsForm : Form<AnotherClanFlagsContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AnotherClanFlagsForm; }
        }

        #endregion
    }
}
