/*
 * Groups the five action-panel tab contexts. Any tab can be supplied by the caller; each one left
 * null falls back to its default context type.
 */
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelContext : RefreshableContext
	{
		#region Props

		public readonly BaseActionPanelTabContext Build;
		public readonly BaseActionPanelTabContext Hero;
		public readonly BaseActionPanelTabContext Research;
		public readonly BaseActionPanelTabContext Training;
		public readonly BaseActionPanelTabContext Tracking;

		#endregion

		/// <summary>
		/// Passes null for every tab, so all five defaults are created.
		/// </summary>
		public ActionPanelContext() : this(null)
		{
		}

		public ActionPanelContext(
			BaseActionPanelTabContext build = null,
			BaseActionPanelTabContext hero = null,
			BaseActionPanelTabContext research = null,
			BaseActionPanelTabContext training = null,
			BaseActionPanelTabContext tracking = null)
		{
			Build = build ?? new ActionPanelBuildContext();
			Hero = hero ?? new ActionPanelHeroContext();
			Research = research ?? new ActionPanelResearchContext();
			Training = training ?? new ActionPanelTrainingContext();
			Tracking = tracking ?? new ActionPanelTrackingContext();
		}
	}
}
