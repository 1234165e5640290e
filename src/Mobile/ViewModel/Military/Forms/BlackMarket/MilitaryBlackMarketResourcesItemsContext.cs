/*
 * Resource item on the black market whose UseItem override calls ExecuteUseCommand directly.
 */
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
    public class MilitaryBlackMarketResourcesItemsContext : BlackMarketResourcesItemsContext
    {
        public MilitaryBlackMarketResourcesItemsContext()
        {
            
        }

        protected override void UseItem ()
        {
            ExecuteUseCommand ();
        }
    }
}
