/*
 * Defines the Stormfall misc tab of My Items as one group of ten categories. After the base data
 * fill, it adds construction boosts built as black market boost item contexts.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.MyItems
{
    public class StormfallMiscTabContext : MiscItemsTabContext
    {
        /// <summary>
        /// All ten categories share a single group link, so they are shown together.
        /// </summary>
        public StormfallMiscTabContext() : base(
            new GroupLink(Base.Forms.BlackMarket.Categories.InventoryKeys,
                          Categories.BlueLightItem,
                          Categories.VipItems,
                          Categories.GemChests,
                          Categories.GemRemovals,
                          Categories.Boosts,
                          Categories.ResetDailyItem,
                          Categories.SpecialItems,
                          Categories.MiscItems,
                          Categories.ConstructionBlocks))
        {
        }

        protected override void FillData(UserReadGuard user)
        {
            // The base fill runs first; the construction boosts collection is then set from
            // GetBoostsList under the same user guard.
            base.FillData(user);

            ConstructionBoostsCollection.GetSetter(GetBoostsList(user))
                                        .Set<Base.Forms.BlackMarket.BoostItems.BlackMarketBoostItemContext>();
        }
    }
}
