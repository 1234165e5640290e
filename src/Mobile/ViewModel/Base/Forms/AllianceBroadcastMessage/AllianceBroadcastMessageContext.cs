/*
 * Form for sending alliance-wide messages and listing those the current user already sent. Refresh
 * loads the alliance note and the user's own AllianceGlobalMessage messages, then works out how
 * many messages the member's rank may still send today. OnSend is gated separately by a counter
 * taken from the form state when the form is enabled and decreased after each successful send
 * command.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceBroadcastMessage
{
	[ViewModelInject(FormType.AllianceBroadcastMessageForm)]
	public class AllianceBroadcastMessageContext : FormContext<AllianceBroadcastMessageContext.State>
	{
		public readonly ContextList<MessageListItem> Messages = new ContextList<MessageListItem>();
		public readonly StringProperty TextMessageToSend = new StringProperty();
		public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();

		public readonly IntProperty AvailableMessageCount = new IntProperty();
		/// <summary>
		/// Copied from CurrentState.MessagesAmount in OnEnabled and decremented by OnSend; it is
		/// kept apart from AvailableMessageCount.
		/// </summary>
		private int _messagesAmount;

		public class State
		{
			public int MessagesAmount;
			public List<int> RankIds;
		}

		protected override void Initialize(UserReadGuard user)
		{
			TitleText.Set(Localizer.Instance.Localize("forms-allianceBroadcastMessage-formTitle"));
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Messages.OnMessagesChanged);
		}

		protected override void OnEnabled()
		{
			// Re-reading on every enable resets the counter to the amount in the state, dropping
			// any decrements from an earlier session.
			_messagesAmount = CurrentState.MessagesAmount;
		}

		protected override void Refresh(UserReadGuard user)
		{
			AllianceNote.Set(user, user.Alliance.Id, false);
			LoadMessages(user);

			var availableMessageCount = 0;
			var alliance = user.Alliance.Message;
			// Only leaders and deputies get a nonzero count; any other rank leaves it at 0. With
			// no message record, or a last send on a different day than the normalized current
			// time, the full daily limit applies; otherwise that rank's sends today are
			// subtracted, so a limit of 5 with 2 sent gives 3.
			switch (user.Alliance.CurrentMember.RankId)
			{
				case AllianceMemberRankId.Leader:
					availableMessageCount = alliance == null || alliance.MessageSentDate.Date != user.Normalization.Time.Date
						? StaticData.Current.AllianceData.LeaderMessagesDailyLimit
						: StaticData.Current.AllianceData.LeaderMessagesDailyLimit - alliance.LeaderDailyMessagesSent;
					break;
				case AllianceMemberRankId.Deputy:
					availableMessageCount = alliance == null || alliance.MessageSentDate.Date != user.Normalization.Time.Date
						? StaticData.Current.AllianceData.DeputyMessagesDailyLimit
						: StaticData.Current.AllianceData.DeputyMessagesDailyLimit - alliance.DeputiesDailyMessagesSent;
					break;
			}
			AvailableMessageCount.Set(availableMessageCount);
		}

		protected IEnumerable<Message> GetMessages(UserReadGuard user)
		{
			// Only alliance global messages sent by the current user are listed.
			return user.Messages.Repository.Messages
				.Where(m => m.Body.TypeId == MessageTypeId.AllianceGlobalMessage &&
					m.Body.UserIdFrom == user.Id);
		}

		protected virtual void LoadMessages(UserReadGuard user)
		{
			Messages.Set(GetMessages(user));
		}

		public void OnSend()
		{
			// Empty text is ignored without any feedback.
			if (string.IsNullOrEmpty(TextMessageToSend))
			{
				return;
			}
			// With no messages left an error box opens and the typed text is discarded.
			if (_messagesAmount == 0)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-allianceMembersForm-globalMessagesAmountInsufficient"), DialogResult.Ok, buttonColor: ButtonColor.Red);
				TextMessageToSend.Set(string.Empty);
				return;
			}
			// The text is trimmed before sending, and the counter and input change only when the
			// command reports success.
			new SendAllianceMessageCmd(TextMessageToSend.Value.Trim(), CurrentState.RankIds).IfOk(cmd =>
			{
				_messagesAmount--;
				TextMessageToSend.Set(string.Empty);
			}).Execute();
		}
	}
}
