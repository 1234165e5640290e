/*
 * Turns one MessageDialog into bindable properties for a row in the dialogs list. The row shows
 * the preview text of the dialog's last message, the unread count and unread flag, the user note
 * and the IsOberon flag. It also keeps the dialog's user id so OpenDialogWithIndex can open that
 * conversation in the mail dialog form.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm
{
	public class DialogsListItem : SimpleContext, ISettableContext<MessageDialog>
	{
		public readonly StringProperty Message = new StringProperty();
		public readonly UserNoteContext UserNote = new UserNoteContext();
		public readonly BoolProperty HasUnreadMessages = new BoolProperty();
		public readonly BoolProperty IsOberon = new BoolProperty();
		public readonly IntProperty UnreadCount = new IntProperty();

		private long _userId;

		public void Set(MessageDialog dialog)
		{
			// A UserId of 0 sets IsOberon, and that same id still goes to UserNote and _userId.
			IsOberon.Set(dialog.UserId == 0);

			UserNote.Set(dialog.UserId);

			UnreadCount.Set(dialog.UnreadCount);
			var messageText = string.Empty;
			// With no messages, the preview stays empty and SetTime is not called.
			if (dialog.Messages != null && dialog.Messages.Count > 0)
			{
				var lastMessage = dialog.Messages.Last();
				messageText = MailHelper.GetMessageText(lastMessage);
				SetTime(lastMessage);
			}
			Message.Set(messageText);
			// Any nonzero count marks the row as unread, not only a positive one.
			HasUnreadMessages.Set(dialog.UnreadCount != 0);

			_userId = dialog.UserId;
		}

		public virtual void SetTime(Message msg) { }

		public virtual void OpenDialogWithIndex()
		{
			AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = _userId });
		}
	}
}
