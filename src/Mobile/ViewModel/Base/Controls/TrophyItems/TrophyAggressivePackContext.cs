/*
 * A trophy item variant that fills the display fields in its own way for each trophy kind it
 * overrides: resources, troops, VIP items, power and bunker items, boosts, and resource info text.
 * Each override reads Params and writes the inherited view properties. Most of them also copy
 * Params.Weight.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Misc;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
	public class TrophyAggressivePackContext : TrophyItemRegularContext
	{
		protected override void SetResourceItemParameters()
		{
			// DoubleValue is floored, so 12.7 becomes 12.
			var resCount = (int)Math.Floor(Params.DoubleValue);
			ShowDescription.Set(false);

			// A nonzero Count wins. Count 3 gives 3, while Count 0 with DoubleValue 12.7 gives 12.
			var count = Params.Count != 0 ? Params.Count : resCount;
			Value.Set(count);
			Count.Set((int)count);
			ResourceType.Set((int)Params.Resource);
			// Title always shows the floored amount, even when Count was used for Value.
			Title.Set(resCount);
			ItemsQuantity.Set(GetFormatedValue(Params.Count));
			Weight = Params.Weight;
		}

		protected override void SetTroopItem()
		{
			ShowDescription.Set(false);
			Value.Set(GetFormatedValue(Params.Count));
			TroopsType.Set((int)Params.Troop);
			Title.Set(StaticData.GetObjectType((int)Params.Troop).Name);
			TitleVisibility.Set(true);
			// Info copies Title, so it must run after Title is set.
			Info.Set(Title.Value);
			Description.Set(StaticData.GetObjectType((int)Params.Troop).Name);
			TroopKindId.Set(TrophyHelper.GetTroopKingId((int)Params.Troop));
			IconIndex.Set((int)TroopsItemHelper.GetTroopType(StaticData.GetObjectType((int)Params.Troop).Id));
			Weight = Params.Weight;
		}

		protected override void SetVipItem()
		{
			// Value defaults to the formatted Count for every kind. ConstructionBlocks later
			// replaces it with the formatted DoubleValue.
			Value.Set(GetFormatedValue(Params.Count));
			switch (Params.Trophy)
			{
				case Types.VipPointsItem:
					// DoubleValue is truncated to an int to pick the VIP points type.
					VipIndex.Set(TrophyHelper.GetVipPointsType((int)Params.DoubleValue));
					Title.Set(TrophyHelper.SetName(Params.Trophy, null, Params.DoubleValue));
					TitleVisibility.Set(true);
					Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipPoints", Params.DoubleValue);
					Value.Set(GetFormatedValue(Params.Count));
					break;
				case Types.VipActivator:
					VipIndex.Set(TrophyHelper.GetVipActivatorType((int)Params.DoubleValue));
					Title.Set(GetTimeString(Params.DoubleValue, false));
					ItemsQuantity.Set(GetFormatedValue(Params.Count));
					TitleVisibility.Set(true);
					Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipActivators", GetTimeString(Params.DoubleValue, true));
					break;
				case Types.Worker:
					Info.SetLocalizedValue("forms-buildingShop-workers_workerName");
					break;
				case Types.ConstructionBlocks:
					Value.Set(GetFormatedValue(Params.DoubleValue));
					Info.SetLocalizedValue("controls-trophyItem-constructionBlocks");
					break;
				case Types.TemporalWorker:
					var type = StaticData.Current.BlackMarketData.GetType(BlackMarketItemId.AdditionalConstructionWorker);
					// If the black market has no such type, Info is left as it was.
					if (type != null)
					{
						Info.Set(type.Name);
					}
					break;
			}

			// Trophy kinds not matched above get only Value and Weight.
			Weight = Params.Weight;
		}

		protected override void SetIncreasePowerItem()
		{
			base.SetIncreasePowerItem();
			// After the base fill, Value is replaced with Count cast to int.
			Value.Set((int)Count);
		}

		protected override void SetBoostItem()
		{
			switch (Params.Trophy)
			{
				case Types.TimeBoost:
					this.TimeBoostType.Set(Params.TimeBoostIndex);
					Value.Set(GetFormatedValue(Params.Count));
					Info.SetLocalizedValue("controls-trophyItem-timeBoosterInfo", Params.StringValue);
					Description.SetLocalizedValue("controls-trophyItem-timeBoosterInfo", Params.Count);
					break;
				case Types.ResourceBoost:
					this.ResourceBoostType.Set(Params.ResourceBoostIndex);
					Value.Set(GetFormatedValue(Params.Count));
					Info.SetLocalizedValue("controls-trophyItem-resourceBoosterInfo", Params.StringValue);
					Description.SetLocalizedValue("controls-trophyItem-resourceBoosterInfo", Params.StringValue);
					break;
				case Types.TroopsBoost:
					Info.SetLocalizedValue("controls-trophyItem-troopBoosterInfo", Params.StringValue);
					Value.Set(GetFormatedValue(Params.Count));
					this.TroopBoostType.Set(Params.TimeBoostIndex);
					break;
				case Types.ConsumptionReduce:
					// Info joins the localized label and the boost title with a space.
					Info.Set($"{Localizer.Instance.Localize("forms-blackMarket-items-comsumptionBoost")} {BlackMarketItemHelper.GetBoostTitle(Params.DoubleValue)}");
					Description.SetLocalizedValue("controls-trophyItem-consumptionReduce", Params.StringValue, BlackMarketItemHelper.GetBoostTitle(Params.DoubleValue));
					Title.Set(Params.Count);
					this.ResourceBoostType.Set(Params.ResourceBoostIndex);
					Value.Set(GetFormatedValue(Params.Count));
					// DoubleValue is read as seconds, so 3600 is shown as one hour in short
					// format.
					Duration.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.DoubleValue), DateFormatModes.Short, false));
					break;
				case Types.TowerBoostItem:
					Index.Set(Params.Index);
					Value.Set(GetFormatedValue(Params.Count));
					Info.SetLocalizedValue("controls-trophyItem-emitterBoost", Params.StringValue);
					Description.SetLocalizedValue("trophyItems-description-towerBoostItem");
					break;
			}

			// The title is hidden only for ResourceBoost, and this applies to every kind,
			// including unmatched ones.
			TitleVisibility.Set(Params.Trophy != Types.ResourceBoost);
			Weight = Params.Weight;
		}

		protected override void SetAutoMoveTroopsBunkerItem()
		{
			base.SetAutoMoveTroopsBunkerItem();
			Value.Set(Params.Count);
		}

		protected override void SetResourcesInfo(string resource, double value, long count)
		{
			// With a zero count, Info shows only the resource name, without the amount.
			Info.Set(count != 0
				? Localizer.Instance.Localize("controls-trophyItem-resourceInfo", resource, value)
				: resource);
		}
	}
}
