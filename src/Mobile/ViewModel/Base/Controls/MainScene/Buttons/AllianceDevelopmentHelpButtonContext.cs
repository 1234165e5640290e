/*
 * Exposes the number of alliance building help requests for a main-scene button, recounts it
 * whenever alliance help changes, and opens the embassy form on those requests when clicked.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
	public class AllianceDevelopmentHelpButtonContext : RefreshableContext
	{
		public readonly IntProperty RequestsCount = new IntProperty ();

		protected override void Subscribe (UserReadGuard user)
		{
			Subscriber.Enable (user.Alliance.Help.OnChanged);
		}

		protected override void Refresh (UserReadGuard user)
		{
			// Only Buildings-type requests are counted; other request types leave the number
			// unchanged.
			RequestsCount.Set (user.Alliance.Help.GetAllianceRequestsCount (AllianceHelpRequestTypeId.Buildings));
		}

		public void HelpAll ()
		{
			// Development requests are the building requests; the embassy opens on them.
			AppViewModel.Forms.Open (FormType.EmbassyForm, new EmbassyContext.State (AllianceHelpRequestTypeId.Buildings));
		}
	}
}
