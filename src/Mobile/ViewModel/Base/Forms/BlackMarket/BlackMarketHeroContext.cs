/*
 * Hero tab of the black market, with inventory keys, artefact packs, special VIP items and
 * construction blocks. It refreshes when the black market items change. Its three subcategories
 * are inventory keys, artefacts and special items. The Artefacts category is redirected to
 * inventory keys whenever the user has no artefacts, both when a category is requested and after
 * each refresh. Artefact packs are sorted so that technologies the user has built come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.VIPItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketHeroContext : MultiTabContext<Categories>, BlackMarketBaseContext.IBMTabContext
	{
		public readonly ContextList<BlackMarketInventoryKeyContext> InventoryKeys = new ContextList<BlackMarketInventoryKeyContext>();
		public readonly ContextList<SpecialPacksContext> ArtefactItems = new ContextList<SpecialPacksContext>();
		public readonly ContextList<BlackMarketConstructionBlocksContext> ConstructionBlocks = new ContextList<BlackMarketConstructionBlocksContext>();
		public readonly ContextList<BlackMarketVipItemContext> SpecialItems = new ContextList<BlackMarketVipItemContext>();

		public readonly BoolProperty InventoryEnabled = new BoolProperty();

		/// <summary>
		/// Explicit event accessors store handlers in this delegate, which the parent form
		/// subscribes to for help text.
		/// </summary>
		private Action<string> _onCategoryChange;

		public event Action<string> OnCategoryChange
		{
			add { _onCategoryChange += value; }
			remove { _onCategoryChange -= value; }
		}

		/// <summary>
		/// This is the fallback category used when Artefacts cannot be shown.
		/// </summary>
		private const Categories BackupCat = Categories.InventoryKeys;

		public BlackMarketHeroContext()
			: base(new GroupLink(Categories.InventoryKeys), new GroupLink(Categories.Artefacts), new GroupLink(Categories.SpecialItems))
		{
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.BlackMarket.ItemsChanged);
		}

		/// <summary>
		/// Requests for Artefacts become InventoryKeys when the user owns no artefacts. Every other
		/// category passes through unchanged.
		/// </summary>
		public override bool TrySetData(Categories cat)
		{
			var category = MustChangeCategory(cat) ? BackupCat : cat;
			return base.TrySetData(category);
		}

		/// <summary>
		/// After the lists are filled, the current category is checked again, because the artefacts
		/// may have run out since it was selected.
		/// </summary>
		protected override void Refresh(UserReadGuard user)
		{
			InventoryEnabled.Set(AppModel.Settings.Features.Inventory.Enabled);
			InventoryKeys.Set(GetKeys(user));
			ArtefactItems.GetSetter(GetArtefactItems(user)).Set<SpecialPacksContext>(user);
			SpecialItems.GetSetter(BlackMarketItemsProvider.GetVipItems(user, BlackMarketItemsProvider.State.BuyableItems)).Set<BlackMarketVipItemContext>();
			ConstructionBlocks.GetSetter(BlackMarketItemsProvider.GetConstructionBlocksItems(user, BlackMarketItemsProvider.State.BuyableItems)).Set<BlackMarketConstructionBlocksContext>();

			if (MustChangeCategory(Data))
			{
				TrySetData(Categories.InventoryKeys);
			}
		}

		/// <summary>
		/// The provider's key list is shown in reverse order.
		/// </summary>
		protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetKeys(UserReadGuard user)
		{
			var items = BlackMarketItemsProvider.GetInventoryKeyItems(user, BlackMarketItemsProvider.State.BuyableItems);
			return items.Reverse();
		}

		/// <summary>
		/// Only technologies from the static inventory-chest table that hold artefacts for the user
		/// are listed. The first sort key puts built technologies (value 0) before unbuilt ones
		/// (value 1). Within each group, a higher GetIndex comes first. For example, a built
		/// AerospaceComplex (3) comes before a built ArtillerySystemsCenter (2).
		/// </summary>
		protected IEnumerable<int> GetArtefactItems(UserReadGuard user)
		{
			var packTypesFromInventory = StaticData.Current.BlackMarketData.InventoryChestsByTechnology.Keys
			   .Where(k => BlackMarketItemHelper.HaveArtefacts(user, k));
			if (packTypesFromInventory.IsNullOrEmpty())
			{
				return Enumerable.Empty<int>();
			}
			return packTypesFromInventory.OrderBy(typeId => IsAwailable(user, typeId)).ThenByDescending(typeId => GetIndex(typeId));
		}

		/// <summary>
		/// Barracks, ArmouredUnitsFactory and any unlisted type share rank 0. OrderBy is stable, so
		/// ties keep the key order of the static table.
		/// </summary>
		private static int GetIndex(int typeId)
		{
			switch ((TechnologyTypeId)typeId)
			{
				case TechnologyTypeId.MotorizedInfantryFactory:
					return 1;
				case TechnologyTypeId.ArtillerySystemsCenter:
					return 2;
				case TechnologyTypeId.ArmouredUnitsFactory:
				case TechnologyTypeId.Barracks:
					return 0;
				case TechnologyTypeId.AerospaceComplex:
					return 3;
				default:
					return 0;
			}
		}

		/// <summary>
		/// This returns a sort key rather than a flag. It is 1 when the technology is missing or
		/// below level 1, and 0 when it is built, so built technologies sort first.
		/// </summary>
		private static int IsAwailable(UserReadGuard user, int typeId)
		{
			var factory = user.Technologies[typeId];
			if (factory == null)
			{
				return 1;
			}
			return factory.Level <= 0 ? 1 : 0;
		}

		/// <summary>
		/// Only Artefacts can require a change. This method opens its own read guard, so it also
		/// works outside Refresh.
		/// </summary>
		private static bool MustChangeCategory(Categories category)
		{
			if (category != Categories.Artefacts)
			{
				return false;
			}

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var hasArtefacts = BlackMarketItemHelper.HaveArtefacts(user);
				return !hasArtefacts;
			}
		}
	}
}
