/*
 * Builds one factory's chest section from a technology id. The id gives the section's title and
 * tier, and the static chest list for that technology becomes the chest rows. Chests without a
 * price, or whose price for this user is null, are left out.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.OwnItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems
{
	/// <summary>
	/// The artefacts of one factory: the inventory chests the shop sells for it, with the factory's
	/// name and chest tier.
	/// </summary>
	public class SpecialPacksContext : SimpleContext, ISettableContext2<int>
	{
		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty ChestTier = new IntProperty();
		public readonly ContextList<BlackMarketChestItemContext> Chests = new ContextList<BlackMarketChestItemContext>();

		public void Set(UserReadGuard user, int technologyTypeId)
		{
			var technology = (TechnologyTypeId)technologyTypeId;
			Name.Set(BlackMarketItemHelper.GetInventoryItemText(technology));
			ChestTier.Set(BlackMarketItemHelper.GetInventoryItemTypeId(technology, true));
			Chests.Set(GetChests(user, technologyTypeId));
		}

		private static IEnumerable<BlackMarketItemBaseContext.Parameters> GetChests(UserReadGuard user, int technologyTypeId)
		{
			// Each kept chest becomes row parameters carrying how many the user owns; ToList runs
			// the query here, while the user guard is still in hand, and not later when the list
			// reads it.
			return StaticData.Current.BlackMarketData.InventoryChestsByTechnology[technologyTypeId]
				.Where(i => i.HasPrice && i.GetPrice(user) != null)
				.Select(i => BlackMarketItemsProvider.GetNewItem(i, false, user.BlackMarket.GetItemsCount(i)))
				.ToList();
		}
	}
}
