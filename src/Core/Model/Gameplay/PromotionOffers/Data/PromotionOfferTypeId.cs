/*
 * Promotion offer types numbered from 1, so the default value 0 matches no named member.
 */
namespace Assets.Core.Model.Gameplay.PromotionOffers.Data{
	public enum PromotionOfferTypeId{
		Trigger = 1,
		BankPackages = 2,
		AgrressiveDiscounts = 3,
		SpecialSales = 4
	}
}
