namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
	/// <summary>
	/// Shop row for a resource mining boost; using it starts the boost. It is bought and used like
	/// the resource packs of the same tab.
	/// </summary>
	public class BlackMarketResourceBoostContext : BlackMarketResourcesItemsContext
	{
	}
}
