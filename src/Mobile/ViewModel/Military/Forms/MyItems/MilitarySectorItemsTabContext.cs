using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Military.Forms.MyItems
{
    /// <summary>
    /// Sector items tab of the military items form; its group holds the categories its lists show:
    /// teleports, auto-hide, shields, additional raid locations and temporary improvements.
    /// </summary>
    public class MilitarySectorItemsTabContext : SectorItemsTabContext
    {
        public MilitarySectorItemsTabContext()
            : base(GetGroupLink()) { }

        /// <summary>
        /// The tab's one group link; the my-items button counts the owned items through it.
        /// </summary>
        public static GroupLink GetGroupLink()
        {
            return new GroupLink(Categories.SectorItems, Categories.Teleports, Categories.UnitsAutoHideItem,
                                 Categories.SectorShield, Categories.AdditionalRaidLocations, Categories.TemporaryImprovements);
        }
    }
}
