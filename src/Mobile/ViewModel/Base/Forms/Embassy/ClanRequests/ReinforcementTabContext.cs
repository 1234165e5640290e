/*
 * Reinforcement request tab that lists reinforcement help requests and opens the reinforcement
 * help popup with no initial state.
 */
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
    public class ReinforcementTabContext : AllianceHelpRequestTabContext<ReinforcementRequestItemContext>
	{
		public ReinforcementTabContext()
            : base(AllianceHelpRequestTypeId.Reinforcement)
		{
		}

		public override void OpenPopup()
		{
			AppViewModel.Popups.Open(PopupType.ReinforcementAllianceHelpPopup, null);
		}
	}
}
