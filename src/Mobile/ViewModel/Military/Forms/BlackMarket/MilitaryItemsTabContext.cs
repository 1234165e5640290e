/*
 * Military items tab built on the extended black-market items tab from four category groups. It
 * subscribes to TabIndex changes while enabled, and each switch hides the proto-crystal help.
 * LoadData adds sector skins and buyable tower boost items to what the base tab loads. Auto-hide
 * items come from the base only while the user's sector has an active bunker. They are built as
 * the military auto-hide item context.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems;


namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
	public class MilitaryItemsTabContext : ItemsTabExtendedContext
	{
		public readonly MilitaryBlackCrystalsContext ProtoItems = new MilitaryBlackCrystalsContext();
		public readonly ContextList<BlackMarketBoostItemContext> EmitterBoostItemsCollection = new ContextList<BlackMarketBoostItemContext>();

		/// <summary>
		/// Each GroupLink gathers the categories shown together; the third groups nine
		/// miscellaneous categories into one group.
		/// </summary>
		public MilitaryItemsTabContext() : base(new[]
		{
			new GroupLink(Categories.VipActivators, Categories.VipPoints),
			new GroupLink(Categories.Boosts),
			new GroupLink(Categories.Teleports, Categories.ArmyPowerBoosts, Categories.SectorShield, Categories.NewLocationsItem, 
			              Categories.ResetDailyItem, Categories.GemChests, Categories.GemRemovals, Categories.CancelUnit, Categories.MiscItems),
			new GroupLink(Categories.ProtoCrystals),
		})
		{
		}

		protected override void OnEnabled()
		{
			base.OnEnabled();
			// OnDisabled removes this same handler, so the subscription lasts only while the tab
			// is enabled.
			TabIndex.OnChange += TabIndexChanged;
		}

		protected override void OnDisabled()
		{
			base.OnDisabled();
			TabIndex.OnChange -= TabIndexChanged;
		}

		protected override void LoadData(UserReadGuard user)
		{
			base.LoadData(user);
			Skins.Set(user, StaticData.Current.SectorSkinTypes);
			var parameters = BlackMarketItemsProvider.GetTowerBoostItems
				(user, BlackMarketItemsProvider.State.BuyableItems).ToList();
			var emitterSetter = EmitterBoostItemsCollection.GetSetter(parameters);
			emitterSetter.Set<BlackMarketBoostItemExtendedContext>();
		}

		protected override IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(UserReadGuard user)
		{
			// Without an active bunker the auto-hide list is empty, whatever the base would
			// return.
			if (user.Sector.HasActiveBunker())
				return base.GetAutoHideItems(user);
			return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
		}
		
		protected override void SetAutoHideItems(UserReadGuard user)
		{
			var autoHideItems = GetAutoHideItems(user);
			AutoHideItems
				.GetSetter(autoHideItems)
				.Set<MilitaryBlackMarketAutoHideItemContext >();
		}

		private void TabIndexChanged()
		{
			ProtoItems.ShowHelp.Set(false);
		}
	}
}
