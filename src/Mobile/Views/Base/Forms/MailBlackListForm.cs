/*
 * Form bound to MailBlackListContext that only reports FormType.MailBlackListForm; all other
 * behaviour is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.MailBlackList;

namespace Assets.Mobile.Views.Base.Forms
{
    public class MailBlackListForm : Form<MailBlackListContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.MailBlackListForm; }
        }
        #endregion
    }
}
