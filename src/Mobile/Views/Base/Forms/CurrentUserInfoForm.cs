/*
 * Form bound to UserInfoContext that reports FormType.CurrentUserInfoForm; all other behaviour is
 * inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;

namespace Assets.Mobile.Views.Base.Forms
{
    public class CurrentUserInfoForm : Form<UserInfoContext>
    {
        #region Public properties

        public override FormType Type
        {
            get { return FormType.CurrentUserInfoForm; }
        }

        #endregion
    }
}
