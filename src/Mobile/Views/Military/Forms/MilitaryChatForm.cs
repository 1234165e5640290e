/*
 * Form bound to ChatContext that reports FormType.ChatForm; everything else comes from Form.
 */
using Assets.Mobile.ViewModel.Base.Forms.Chat;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Forms
{
    public class MilitaryChatForm : Form<ChatContext>
    {
        public override FormType Type { get { return FormType.ChatForm; } }
    }
}
