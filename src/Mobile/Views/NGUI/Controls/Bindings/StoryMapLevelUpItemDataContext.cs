using System.Collections.ObjectModel;
using Assets.Mobile.ViewModel.Base.Forms.Radar;

namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Represents additional information about a "Level-up quest" item on the Admiral map.
    /// </summary>
    public class StoryMapLevelUpItemDataContext : StoryMapItemDataContext
    {
        /// <summary>
        /// Level-up items index into the LevelUpMissions list of the map context.
        /// </summary>
        protected override ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext)
        {
            return parentContext.LevelUpMissions;
        }
    }
}
