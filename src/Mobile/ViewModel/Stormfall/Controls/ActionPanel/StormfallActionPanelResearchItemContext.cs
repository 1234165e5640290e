/*
 * Stormfall action-panel research item whose project map is the single fixed entry 0.
 */
using Assets.Mobile.ViewModel.Base.Controls.ActionPanel;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Stormfall.Controls.ActionPanel
{
	public class StormfallActionPanelResearchItemContext : BaseActionPanelResearchItemContext
	{
		public StormfallActionPanelResearchItemContext()
		{
		}

		/// <summary>
		/// A static list, so every call returns the same instance.
		/// </summary>
		static readonly List<int> ProjectMap = new List<int>{ 0 };

		protected override IEnumerable<int> GetProjectMap()
		{
			return ProjectMap;
		}
	}
}
