/*
 * Resource request tab that lists resource help requests and opens the resource help popup with no
 * initial state.
 */
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
	public class ResourcesTabContext : AllianceHelpRequestTabContext<ResourcesRequestItemContext>
	{
		public ResourcesTabContext() : base(AllianceHelpRequestTypeId.Resources)
		{
		}

		public override void OpenPopup()
		{
			AppViewModel.Popups.Open(PopupType.ResourcesAllianceHelpPopup, null);
		}
	}
}
