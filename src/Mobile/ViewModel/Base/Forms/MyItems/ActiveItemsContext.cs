/*
 * Combines an ActiveItemContext header with a list of black market item contexts of type T for one
 * category. Set fills the header first and then the list from GetItemsList. GetItemsList picks the
 * provider call that matches the category and applies that category's own rules. It then keeps
 * only items that have a price or that the user already owns.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public class ActiveItemsContext<T> : RefreshableContext where T : RefreshableContext, ISettableContext<BlackMarketItemBaseContext.Parameters>, new()
    {
        public readonly ContextList<T> Items = new ContextList<T>();
        public readonly ActiveItemContext ActiveItem = new ActiveItemContext();

        public void Set(UserReadGuard user, BlackMarketItemTypeId bmTypeId, EffectTypeId[] effectTypes = null, ResourceTypeId? resourceTypeId = null)
        {
            ActiveItem.Set(user, bmTypeId, effectTypes, resourceTypeId);
            Items.Set(GetItemsList(user, bmTypeId, effectTypes, resourceTypeId));
        }

        private static bool ValidateBmItemsVisibility(UserReadGuard user, BlackMarketItemTypeId bmTypeId)
        {
            // Worker items are shown if the count check for the category passes or if the category
            // appears among the user's products; either condition is enough.
            return BlackMarketItemsProvider.ValidateItemsCountByTypeId(user, bmTypeId)
                 || user.CheckBlackMarketItemInProducts(bmTypeId);
        }
        
        private static IEnumerable<BlackMarketItemBaseContext.Parameters> GetItemsList(UserReadGuard user, BlackMarketItemTypeId bmTypeId, EffectTypeId[] effectTypes, ResourceTypeId? resourceTypeId)
        {
            // Starts as an empty list, so a category with no case below yields an empty sequence
            // rather than null.
            var bmItems = new List<BlackMarketItemBaseContext.Parameters>();
            switch (bmTypeId)
            {
                case BlackMarketItemTypeId.EffectItems:
                    // A non-empty or null effect-type array goes to the provider, while an empty
                    // array returns null before any lookup is made.
                    if(effectTypes != null && effectTypes.Length == 0)
                    {
                        return null;
                    }
                    bmItems = BlackMarketItemsProvider.GetEffectItems(user, BlackMarketItemsProvider.State.AllItems, null, false, effectTypes).ToList();
                    break;
                case BlackMarketItemTypeId.ResercherItems:
                    // When the visibility check fails, the list becomes null and the method
                    // returns null instead of an empty list.
                    bmItems = ValidateBmItemsVisibility(user, bmTypeId) ? BlackMarketItemsProvider.GetResearchers(user, BlackMarketItemsProvider.State.AllItems).ToList() : null;
                    break;
                case BlackMarketItemTypeId.ConstructionWorkerItems:
                    bmItems = ValidateBmItemsVisibility(user, bmTypeId) ? BlackMarketItemsProvider.GetConstructionWorkers(user, BlackMarketItemsProvider.State.AllItems).ToList() : null;
                    break;
                case BlackMarketItemTypeId.ItemDestroyerItems:
                    bmItems = ValidateBmItemsVisibility(user, bmTypeId) ? BlackMarketItemsProvider.GetDestroyerItems(user, BlackMarketItemsProvider.State.AllItems).ToList() : null;
                    break;
                case BlackMarketItemTypeId.VipActivatorItems:
                    bmItems = BlackMarketItemsProvider.GetVipActivators(user, BlackMarketItemsProvider.State.AllItems).ToList();
                    break;
                case BlackMarketItemTypeId.ResourceBoostItems:
                    // Resource boosts need a resource to filter by, so without one no list is
                    // built.
                    if (!resourceTypeId.HasValue)
                    {
                        return null;
                    }
                    bmItems = BlackMarketItemsProvider.GetResourceAccelerationItems(user, BlackMarketItemsProvider.State.AllItems).Where(
                        bmI =>
                            {
                                var type = BlackMarketItemHelper.GetResourceBoostTypeId(bmI.Item.ResourcesBoostData.Resources);
                                // An item is kept if it boosts the requested resource or if the
                                // helper gives no single resource type for it; for example, a
                                // Money request keeps Money items and items of no single type, and
                                // drops Uranium items.
                                return !type.HasValue || type.Value == resourceTypeId.Value;
                            }).ToList();
                    break;
                case BlackMarketItemTypeId.ResourceConsumptionItems:
                    bmItems = BlackMarketItemsProvider.GetConsumptionBoostItems(user, BlackMarketItemsProvider.State.AllItems).ToList();
                    break;
            }
            // The final filter keeps items that can be bought or that the user holds at least one
            // of, so unpriced items the user does not own are hidden. A null list passes through
            // as null.
            return bmItems == null ? null : bmItems.Where(bmI => bmI.Item.HasPrice || user.BlackMarket.GetItemsCount(bmI.Item) > 0);
        }
    }
}
