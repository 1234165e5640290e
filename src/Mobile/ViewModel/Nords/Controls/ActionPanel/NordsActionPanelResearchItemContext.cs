/*
 * Research item whose project map is the fixed list 1, 2. The list is static, so every instance
 * shares it.
 */
using System.Collections.Generic;
using Assets.Mobile.ViewModel.Base.Controls.ActionPanel;

namespace Assets.Mobile.ViewModel.Nords.Controls.ActionPanel
{
    public class NordsActionPanelResearchItemContext : BaseActionPanelResearchItemContext
    {
        private static readonly List<int> ProjectMap = new List<int>() { 1, 2 };

        protected override IEnumerable<int> GetProjectMap()
        {
            return ProjectMap;
        }
    }
}
