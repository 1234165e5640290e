/*
 * Form bound to MailFriendsContext that only reports FormType.MailFriendsForm; all other behaviour
 * is inherited from Form.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.MailFriends;

namespace Assets.Mobile.Views.Base.Forms
{
    public class MailFriendsForm : Form<MailFriendsContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.MailFriendsForm; }
        }

        #endregion
    }
}
