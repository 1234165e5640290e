/*
 * Promotion offer states with fixed, non-contiguous numbers: New is 0, then 5, 8 and 9.
 */
namespace Assets.Core.Model.Gameplay.PromotionOffers.Data{
	public enum PromotionOfferStateId{
		New = 0,
		IsRead = 5,
		Closed = 8,
		Bought = 9
	}
}
