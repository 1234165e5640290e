/*
 * A trophy item variant for battle result screens. It adds a Rareness property and forces the
 * description to show. Inventory items, keys and resources are filled with rarity, tier, race and
 * description data, and the background type is 0.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
	public class TrophyItemBattleResultContext : TrophyItemRegularContext
	{
		public readonly IntProperty Rareness = new IntProperty();

		public override void Set(UserReadGuard user, Parameters value)
		{
			base.Set(user, value);
			// This runs after base.Set, so it overrides whatever the base chose for
			// ShowDescription.
			ShowDescription.Set(true);
		}

		protected override void SetInventoryItem()
		{
			InventoryItem.Set(Params.InventoryItem.TypeId);
			var rarenessType = (int)Params.InventoryItem.Rareness;
			Rareness.Set(rarenessType);
			ChestRarity.Set(rarenessType);
			ShowQuantity.Set(false);
			Value.Set(Params.Count);
			// Without a tier, only the common fields above are set and Description is left
			// untouched.
			if (!Params.InventoryItem.Tier.HasValue)
			{
				return;
			}

			if (Params.Trophy == Types.InventoryChest)
			{
				// The tier value is cast to a technology type. Barracks, MotorizedInfantryFactory,
				// ArtillerySystemsCenter and AerospaceComplex map to chest tiers 1 to 4, and any
				// other value leaves ChestTier and Description unchanged.
				switch ((TechnologyTypeId)Params.InventoryItem.Tier.Value)
				{
					case TechnologyTypeId.Barracks:
						ChestTier.Set(1);
						Description.SetLocalizedValue("forms-formHero_inventoryItemSealed_typeNords");
						break;
					case TechnologyTypeId.MotorizedInfantryFactory:
						ChestTier.Set(2);
						Description.SetLocalizedValue("forms-formHero_inventoryItemSealed_typeOrks");
						break;
					case TechnologyTypeId.ArtillerySystemsCenter:
						ChestTier.Set(3);
						Description.SetLocalizedValue("forms-formHero_inventoryItemSealed_typeElves");
						break;
					case TechnologyTypeId.AerospaceComplex:
						ChestTier.Set(4);
						Description.SetLocalizedValue("forms-formHero_inventoryItemSealed_typeDragons");
						break;
				}
			}
			else
			{
				// Non-chest items take their description from the static inventory name, but only
				// when the type exists.
				var type = StaticData.Current.InventoryData.GetInventoryItem(Params.InventoryItem.TypeId);
				if (type != null)
				{
					Description.Set(type.Name);
				}
			}
		}

		protected override void SetInventoryKey()
		{
			Rareness.Set((int)Params.InventoryKey.Rareness);
			KeyRarity.Set((int)Params.InventoryKey.Rareness);
			ShowQuantity.Set(false);
			var techType = (TechnologyTypeId)Params.InventoryKey.RequiredTechnology;
			Description.Set(BlackMarketItemHelper.GetInventoryItemText(techType));
			// The same id is used for both ChestTier and KeyRace.
			ChestTier.Set(BlackMarketItemHelper.GetInventoryItemTypeId(techType, false));
			KeyRace.Set(BlackMarketItemHelper.GetInventoryItemTypeId(techType, false));
			Value.Set(Params.Count);
		}

		protected override void SetResourceItem()
		{
			// The shown value is floored while Title keeps the raw amount, so 1500.9 shows 1500 as
			// the value and 1500.9 as the title.
			var resCount = (long)Math.Floor(Params.DoubleValue);
			Value.Set(GetFormatedValue(resCount));
			// The top index appears only when there is more than one item.
			ShowTopIndex.Set(Params.Count > 1);
			ResourceType.Set((int)Params.Resource);
			Title.Set(Params.DoubleValue);
			ItemsQuantity.Set(GetFormatedValue(Params.Count));
			Description.Set(GetResourcesDescription(Params.Resource));
			Weight = Params.Weight;
		}

		protected override void SetBackgroundTypeId()
		{
			// Battle results use background 0. The battleground subclass uses 1.
			BackgroundTypeId.Set(0);
		}
	}
}
