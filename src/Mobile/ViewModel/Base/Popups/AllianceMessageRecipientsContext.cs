/*
 * Lets the player choose which alliance ranks receive a broadcast message before the message form
 * opens. Set fills the rank checklist with every rank value except Leader and Invited. OnWrite
 * closes the popup and opens the broadcast form with the selected ranks and the message count from
 * this popup's state.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
	using Assets.Core.Model.Gameplay.Alliances.Data;
	using Assets.Core.ViewModel;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Core.ViewModel.Common.Navigation;
	using Assets.Mobile.ViewModel.Base.Forms.AllianceBroadcastMessage;
	using System;
	using System.Linq;

	public class AllianceMessageRecipientsContext : PopupContext<AllianceMessageRecipientsContext.State>
	{
		public readonly ContextList<RankCheckerItemContext> Ranks = new ContextList<RankCheckerItemContext>();

		public AllianceMessageRecipientsContext()
		{

		}

		protected override void Set()
		{
			// Built from Enum.GetValues, so any rank value not excluded here appears in the list.
			var rankRange = Enum.GetValues(typeof(AllianceMemberRankId))
				.Cast<AllianceMemberRankId>()
				.Where(r => r != AllianceMemberRankId.Leader && r != AllianceMemberRankId.Invited);

			Ranks.Set(rankRange);
		}

		public void OnWrite()
		{
			OnClose();
			// Selected ranks are sent as their integer values in list order; if none are checked,
			// the list is empty.
			AppViewModel.Forms.Open(
				FormType.AllianceBroadcastMessageForm, 
				new AllianceBroadcastMessageContext.State
				{
					RankIds = Ranks.List.Where(r => r.IsSelected).Select(r => (int) r.RankId).ToList(),
					MessagesAmount = CurrentState.MessagesAmount 
				});
		}

		public void OnClose()
		{
			Close(false);
		}

		public class State
		{
			public int MessagesAmount;

			public State(int amount)
			{
				MessagesAmount = amount;
			}
		}
	}
}
