/*
 * Military resources tab that loads uranium, titanite and money kits from the provider's kit
 * collection for each resource type, using the military item context for each entry.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;


namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
	public class MilitaryResourcesTabContext : BlackMarketResourcesExtendedContext
	{
		protected override void LoadMainResources(UserReadGuard user)
		{
			// This tab uses CreateResKitCollection, while MilitaryResourcesItemsTabContext fills
			// its kit lists through GetResourceKitCollection.
			UraniumKitCollection.GetSetter(
				BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Uranium)).Set<MilitaryBlackMarketResourcesItemsContext >();
			TitaniteKitCollection.GetSetter(
				BlackMarketItemsProvider.CreateResKitCollection(user, ResourceTypeId.Titanite)).Set<MilitaryBlackMarketResourcesItemsContext >();
			MoneyKitCollection.GetSetter(BlackMarketItemsProvider.CreateResKitCollection
				(user, ResourceTypeId.Money)).Set<MilitaryBlackMarketResourcesItemsContext >();
		}
	}
}
