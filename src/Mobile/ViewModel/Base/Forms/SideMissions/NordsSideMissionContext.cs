using Assets.Mobile.ViewModel.Base.Forms.Radar;

namespace Assets.Mobile.ViewModel.Base.Forms.SideMissions
{
    /// <summary>
    /// Side mission form of the Nords flavour: the mission step as in the base form, with the map
    /// of level-up and side missions that the flavour's views draw beside it.
    /// </summary>
    public class NordsSideMissionContext : SideMissionContext
    {
        public readonly StoryMapContext StoryMap = new StoryMapContext();
    }
}
