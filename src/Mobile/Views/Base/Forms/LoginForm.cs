/*
 * Form bound to LoginContext that only reports FormType.LoginForm; all other behaviour is
 * inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Authorization;

namespace Assets.Mobile.Views.Base.Forms
{
    public class LoginForm : Form<LoginContext>
    {
        #region Form implementaion

        public override FormType Type
        {
            get { return FormType.LoginForm; }
        }

        #endregion
    }
}
