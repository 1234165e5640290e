/*
 * Form over MilitaryUserInfoContext whose Type reports FormType.CurrentUserInfoForm, a name that
 * differs from the class name.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.UserInfo;

namespace Assets.Mobile.Views.Military.Forms.UserInfo {
    public class MilitaryUserInfoForm : Form<MilitaryUserInfoContext> {
        public override FormType Type { get { return FormType.CurrentUserInfoForm; } }
    }
}
