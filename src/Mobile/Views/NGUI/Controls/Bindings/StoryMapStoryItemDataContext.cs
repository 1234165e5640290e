using System.Collections.ObjectModel;
using Assets.Mobile.ViewModel.Base.Forms.Radar;

namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Represents additional information about a "Story quest" item on the Admiral map.
    /// </summary>
    public class StoryMapStoryItemDataContext : StoryMapItemDataContext
    {
        /// <summary>
        /// Story items index into the SideMissions list of the map context.
        /// </summary>
        protected override ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext)
        {
            return parentContext.SideMissions;
        }
    }
}
