/*
 * Resource help item that shows how much the requester still needs and opens the send-resources
 * flow toward them.
 */
using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.SendResources;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
	public class ResourcesRequestItemContext : AllianceHelpRequestItemBaseContext
	{
		public readonly ResourcesContext RequiredResources = new ResourcesContext();

		public override void Set(UserReadGuard user, State state)
		{
			base.Set(user, state);

			if (state == null || state.ResourcesInfo == null)
				return;

			// The outstanding amount is requested minus confirmed: 1000 requested with 400
			// confirmed shows 600.
			RequiredResources.Set(state.ResourcesInfo.ResourcesRequested - state.ResourcesInfo.ResourcesConfirmed);
		}

		protected override void DoAction()
		{
			SendResourcesContext.CheckAndOpenSendResources(UserId);
		}
	}
}
