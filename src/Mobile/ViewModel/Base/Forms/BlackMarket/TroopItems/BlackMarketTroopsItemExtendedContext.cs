/*
 * Extends the troop offer with a quantity selector, a required-objects panel and the unit's tech
 * level. Initialize hooks the selector, so each quantity change rescales the shown total and the
 * pre-discount price. Refresh runs the base refresh first and then overrides the name with the
 * type's plain name.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Core.Model;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.TroopItems
{
	public class BlackMarketTroopsItemExtendedContext : BlackMarketTroopsItemContext
	{
		public readonly UnitRequiredObjectsContext RequiredObjectsContext;
		public readonly UnitInfoBlackMarketContext BuyContext;

		public readonly IntProperty Level;
		
		public BlackMarketTroopsItemExtendedContext()
		{
			RequiredObjectsContext = new UnitRequiredObjectsContext();
			BuyContext = new UnitInfoBlackMarketContext();
			Level = new IntProperty();
		}
		
		protected override void Initialize(UserReadGuard user)
		{
			base.Initialize(user);
			// Hooked once in Initialize so that each change of the selector's value updates the
			// totals.
			BuyContext.InputSelectorValue.OnChange += InputSelectorValueOnChange;
		}
		
		protected override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);
			// When no type is set, only the base refresh applies.
			if (Type.Value == null)
				return;

			BuyContext.Set(Type.Value);
			RequiredObjectsContext.Set(user, Type.Value, UnitInfoContext.UnitSource.BlackMarket);
			Name.Set(Type.Value.Name);
			
			var techLevel = TroopsHelper.GetTroopTechLevel(user, Type);
			// Shows 0 when the helper returns no tech level.
			Level.Set(techLevel.HasValue ? techLevel.Value : 0);
		}
		
		private void InputSelectorValueOnChange()
		{
			var counter = BuyContext.InputSelectorValue;
			// The total is the unit price times the quantity, e.g. 50 gold × 3 gives 150.
			GoldMoneyCount.Set(PriceInGoldMoney * counter);

			// OriginalPrice is present only when a discount applies, so the struck-through old
			// price is scaled only in that case.
			if (OriginalPrice == null) return;
			
			ItemPrice.SetOldPrice(Resources.FromGoldMoney(OriginalPrice.GoldMoney * counter));
		}
	}
}
