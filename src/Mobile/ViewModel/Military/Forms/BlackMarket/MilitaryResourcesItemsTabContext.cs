/*
 * Military resources-items tab that adds lists of money, titanite and uranium kits to the base
 * tab. The base receives the single group link from GetGroupLink. FillData runs the base fill
 * first. It then fills each kit list from the provider's kit collection for its resource type,
 * with MilitaryBlackMarketResourcesItemsContext as the item type.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;


namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
	internal class MilitaryResourcesItemsTabContext : ResourcesItemsTabContext
	{
		public readonly ContextList<BlackMarketItemBaseContext> MoneyKits = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> TitaniteKits = new ContextList<BlackMarketItemBaseContext>();
		public readonly ContextList<BlackMarketItemBaseContext> UraniumKits = new ContextList<BlackMarketItemBaseContext>();

		/// <summary>
		/// The link comes from the static GetGroupLink so the tab and its other callers share one
		/// category list.
		/// </summary>
		public MilitaryResourcesItemsTabContext() : base(new[] { GetGroupLink() })
		{
		}

		/// <summary>
		/// The tab's one group link; the my-items button counts the owned items through it.
		/// </summary>
		public static GroupLink GetGroupLink()
		{
			// A new link is built on every call and covers six categories, including the three kit
			// categories.
			return new GroupLink(Categories.ActiveTemporyWorker, Categories.ResourceAcceleration, Categories.UraniumKits,
				Categories.TitaniteKits, Categories.MoneyKits, Categories.ConstructionItems);
		}

		protected override void FillData(UserReadGuard user)
		{
			base.FillData(user);
			// The three kit lists differ only in the ResourceTypeId passed to the provider.
			MoneyKits.GetSetter(BlackMarketItemsProvider.GetResourceKitCollection(user, ResourceTypeId.Money))
				.Set<MilitaryBlackMarketResourcesItemsContext >();
			TitaniteKits.GetSetter(BlackMarketItemsProvider.GetResourceKitCollection(user, ResourceTypeId.Titanite))
				.Set<MilitaryBlackMarketResourcesItemsContext >();
			UraniumKits.GetSetter(BlackMarketItemsProvider.GetResourceKitCollection(user, ResourceTypeId.Uranium))
				.Set<MilitaryBlackMarketResourcesItemsContext >();
		}
	}
}
