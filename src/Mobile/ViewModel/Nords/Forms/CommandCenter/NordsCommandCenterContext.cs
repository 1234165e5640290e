/*
 * Command center context whose troops-in-sector tab is a new NordsTroopsInSectorContext, created
 * each time that tab is requested.
 */
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;

namespace Assets.Mobile.ViewModel.Nords.Forms.CommandCenter
{
    public class NordsCommandCenterContext : CommandCenterContext
    {
        protected override TabItem GetTroopsInSectorTab()
        {
            return new TabItem(new NordsTroopsInSectorContext());
        }
    }
}
