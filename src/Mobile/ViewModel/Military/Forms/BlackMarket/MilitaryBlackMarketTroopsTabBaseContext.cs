/*
 * Tab view model that lists the black-market troop offers of one category and tracks which offer
 * is selected for buying. Refresh rebuilds Collection from GetTroops. GetTroops keeps offers whose
 * sale end is unset or still ahead of the user's normalized time, then maps them to object types
 * and filters them by the tab's category. Each item state carries OnItemSelect as its callback. On
 * selection, or with -1 on enable, OnItemSelect points BuyContext at that type, marks the matching
 * items as selected and sets ShowSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Military.Forms.UnitShop;


namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
	public class MilitaryBlackMarketTroopsTabBaseContext : ConstantTabContext<Categories>
	{
		private readonly Categories _category;
		public readonly ContextList<MilitaryUnitShopItemContext> Collection = new ContextList<MilitaryUnitShopItemContext>();

		public readonly MilitaryBlackMarketUnitBuyingContext BuyContext = new MilitaryBlackMarketUnitBuyingContext();

		public readonly BoolProperty ShowSelected = new BoolProperty();

		public MilitaryBlackMarketTroopsTabBaseContext(Categories category)
		{
			_category = category;
		}

		/// <summary>
		/// Groups that the infantry tab accepts; TechnicsGroups below plays the same role for the
		/// technics tab, and both apply only to non-strategy units.
		/// </summary>
		public static readonly TroopsGroupId[] InfantryGroups =
		{
			TroopsGroupId.Infantry, TroopsGroupId.Infantry2,
			TroopsGroupId.Armoured, TroopsGroupId.Armoured2,
		};

		public static readonly TroopsGroupId[] TechnicsGroups =
		{
			TroopsGroupId.Artillery, TroopsGroupId.Artillery2,
			TroopsGroupId.Aerospace, TroopsGroupId.Aerospace2,
		};

		public override Categories Data
		{
			get { return _category; }
		}

		protected override void OnEnabled()
		{
			// Passing -1 resets BuyContext and, unless some listed type has Id -1, deselects every
			// item, so ShowSelected ends false.
			OnItemSelect(-1);
		}

		protected override void Refresh(UserReadGuard user)
		{
			var state = GetTroops(user);
			Collection.Set(state);
		}

		private void OnItemSelect(int typeId)
		{
			var type = StaticData.GetObjectType(typeId);
			BuyContext.Set(type, TroopsOwnerType.Own);
			// ShowSelected is cleared first and set again after the loop, so it is true only when
			// some listed item matches typeId.
			ShowSelected.Set(false);
			var isFound = false;
			foreach (var item in Collection.List)
			{
				item.Select(item.Type.Value.Id == typeId);
				if (item.Type.Value.Id == typeId) isFound = true;
			}
			ShowSelected.Set(isFound);
		}

		protected IEnumerable<MilitaryUnitShopItemContext.State> GetTroops(UserReadGuard user)
		{
			// The sale-window check compares each offer's SaleToDateTime against the user's
			// normalized time, not a local clock.
			var now = user.Normalization.Time;
			var collection = StaticData.Current.BlackMarketData.TroopTypes
				.Where(type => !type.SaleToDateTime.HasValue || type.SaleToDateTime.Value > now)
				.Select(type => StaticData.GetObjectType((int) type.TroopsTypeId))
				.Where(type =>
				       {
					       // Offers whose type is missing from static data, or lacks troops or
					       // saleable info, are dropped instead of shown.
					       if (type == null || type.TroopsInfo == null || type.SaleableInfo == null) return false;
					       var isStrategy = ((TroopsTypeId) type.Id).IsStrategyUnit();
					       // Strategy units appear only on the strategy tab; any category other
					       // than the three handled yields an empty list.
					       switch (_category)
					       {
						       case Categories.InfantryTroops:
							       return !isStrategy && InfantryGroups.Contains(type.TroopsInfo.GroupId);
						       case Categories.TechnicTroops:
							       return !isStrategy && TechnicsGroups.Contains(type.TroopsInfo.GroupId);
						       case Categories.StrategyTroops:
							       return isStrategy;
					       }
					       return false;
				       })
				.Select(type => CreateItemState(type));
			// The query is deferred, so the filtering runs when the caller enumerates it, with now
			// already fixed at call time.
			return collection;
		}

		protected MilitaryUnitShopItemContext.State CreateItemState(SceneObjectType type)
		{
			var result = new MilitaryUnitShopItemContext.State();
			result.Type = type;
			// Each item reports its selection through OnItemSelect, which updates BuyContext and
			// the selected flag of every item in the list.
			result.OnSelectCallback = OnItemSelect;
			result.IsBlackMarket = true;
			return result;
		}
	}
}
