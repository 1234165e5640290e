/*
 * Lists building help requests, shows their count after each refresh, and lets the player answer
 * all of them with one command.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Commands;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
	public class ConstructionHelpRequestTabContext : AllianceHelpRequestBaseTabContext<ConstructionHelpRequestItemContext>
	{
		public readonly IntProperty RequestsAmount = new IntProperty();

		private bool _isHelpInProgress;

		public ConstructionHelpRequestTabContext() : base(AllianceHelpRequestTypeId.Buildings)
		{
		}

		protected override bool ReturnCompleted
		{
			get { return false; }
		}

		protected override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);

			RequestsAmount.Set(GetRequestsCount(user));
		}

		public void HelpAll()
		{
			// Blocks a second help-all command while one is running; the flag is cleared when it
			// finishes, whatever the outcome.
			if (_isHelpInProgress)
				return;
			var cmd = new RespondAllAllianceHelpCmd(AllianceHelpRequestTypeId.Buildings);
			cmd.IfStarting(c => _isHelpInProgress = true)
				.IfFinished(c => _isHelpInProgress = false)
				.Execute();
		}
	}
}
