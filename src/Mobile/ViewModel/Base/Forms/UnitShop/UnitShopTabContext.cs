/*
 * Lists the purchasable troop types for one unit shop tab. The tab is fixed in the constructor,
 * and CurrentGroupsIds maps it to two troop groups. Refresh filters the static scene object types
 * down to saleable, non-strategy troops in those groups, then sorts the types this user has
 * unlocked ahead of the locked ones.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{
	public class UnitShopTabContext : ConstantTabContext<UnitShopBaseContext.Tab>
	{
		private readonly UnitShopBaseContext.Tab _tab;

		public readonly ContextList<UnitShopItemContext> Collection = new ContextList<UnitShopItemContext>();

		public UnitShopTabContext(UnitShopBaseContext.Tab tab) { _tab = tab; }

		public override UnitShopBaseContext.Tab Data { get { return _tab; } }

		protected override void Refresh(UserReadGuard user)
		{
			Collection.Set(GetTroopsForCurrentTab(user));
		}

		/// <summary>
		/// Builds a new array on each access. Any tab not listed, such as Queue, gives an empty
		/// array and therefore an empty list.
		/// </summary>
		protected TroopsGroupId[] CurrentGroupsIds
		{
			get
			{
				switch (_tab)
				{
					case UnitShopBaseContext.Tab.Infantry:
						return new[] { TroopsGroupId.Infantry, TroopsGroupId.Infantry2 };

					case UnitShopBaseContext.Tab.Armoured:
						return new[] { TroopsGroupId.Armoured, TroopsGroupId.Armoured2 };

					case UnitShopBaseContext.Tab.Artillery:
						return new[] { TroopsGroupId.Artillery, TroopsGroupId.Artillery2 };

					case UnitShopBaseContext.Tab.Aerospace:
						return new[] { TroopsGroupId.Aerospace, TroopsGroupId.Aerospace2 };

					default:
						return new TroopsGroupId[] { };
				}
			}
		}

		protected List<SceneObjectType> GetTroopsForCurrentTab(UserReadGuard user)
		{
			// A type qualifies only if it has troops and saleable info, a nonzero sale limit, a
			// non-strategy id and a group from this tab. CurrentGroupsIds is re-evaluated for
			// every candidate.
			var typesCurrentTab = StaticData.Current.SceneObjectTypes
				.Where(sot => sot.TroopsInfo != null
							  && sot.SaleableInfo != null
							  && sot.SaleableInfo.Limit != 0
							  && !((TroopsTypeId)sot.Id).IsStrategyUnit()
							  && CurrentGroupsIds.Contains(sot.TroopsInfo.GroupId)).ToList();

			// Only the locked state is compared, so locked types move after unlocked ones.
			// List.Sort is not stable, so types with the same state may not keep their static-data
			// order. The user's buying object is looked up on every comparison.
			typesCurrentTab.Sort((left, right) =>
			{
				var leftIsLocked = user.Buying.GetBuyingObject(left).Buyable.IsLocked;
				var rightIsLocked = user.Buying.GetBuyingObject(right).Buyable.IsLocked;
				if (leftIsLocked == rightIsLocked)
				{
					return 0;
				}
				if (leftIsLocked && !rightIsLocked)
				{
					return 1;
				}
				return -1;
			});

			return typesCurrentTab;
		}
	}
}
