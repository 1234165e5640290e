namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
	/// <summary>
	/// Shop row for a construction items pack; it is bought and used like the other resource
	/// packs.
	/// </summary>
	public class BlackMarketConstructionItemsContext : BlackMarketResourcesItemsContext
	{
	}
}
