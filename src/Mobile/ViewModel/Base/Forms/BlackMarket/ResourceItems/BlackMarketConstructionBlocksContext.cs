namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
	/// <summary>
	/// Shop row for construction blocks, used at once to add construction points. It is bought and
	/// used like the resource packs of the same tab.
	/// </summary>
	public class BlackMarketConstructionBlocksContext : BlackMarketResourcesItemsContext
	{
	}
}
