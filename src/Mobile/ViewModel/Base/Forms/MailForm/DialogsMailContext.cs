/*
 * Backs the conversations tab. Enabling it shows a waiting state and sends GetConversationsCmd,
 * whose success callback marks the context dirty and clears IsWaiting. Refresh rebuilds Dialogs
 * from the user's messages through MailHelper.GetDialogs, and message changes are subscribed to as
 * well. Two actions open the black-list form and the friends form with the All filter.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.MailFriends;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm
{
	public class DialogsMailContext : RefreshableContext
	{
		public readonly ContextList<DialogsListItem> Dialogs = new ContextList<DialogsListItem>();
		public readonly BoolProperty IsWaiting = new BoolProperty();

		protected override void OnEnabled()
		{
			IsWaiting.Set(true);

			var cmd = new GetConversationsCmd();
			// IsWaiting is cleared only in this success callback.
			cmd.IfOk(cmd1 =>
			{
				MarkAsDirty();
				IsWaiting.Set(false);
			}).Execute();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Messages.OnMessagesChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			Dialogs.Set(MailHelper.GetDialogs(user));
		}

		public void ShowBlackList()
		{
			AppViewModel.Forms.Open(FormType.MailBlackListForm, null);
		}

		public void ShowFriends()
		{
			AppViewModel.Forms.Open(FormType.MailFriendsForm, new MailFriendsContext.State { FilterType = MailFriendsContext.FriendsFilterType.All });
		}
	}
}
