namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BoostItems
{
	/// <summary>
	/// The boost row of the extended item tabs (troop sending and tower boosts); it shows and buys
	/// a boost like the plain row.
	/// </summary>
	public class BlackMarketBoostItemExtendedContext : BlackMarketBoostItemContext
	{
	}
}
