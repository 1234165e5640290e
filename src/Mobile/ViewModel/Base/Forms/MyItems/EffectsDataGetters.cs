/*
 * Extension filters that split a user's effects into the categories the active-items tab shows.
 * They filter by effect type and, for some types, also by feature settings and black-market static
 * data. Each is a lazy iterator, so its checks run again every time the result is enumerated.
 * Types not named in a switch are dropped. The type sets of the categories do not overlap, so no
 * effect lands in two lists.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
	public static class EffectsDataGetters
	{
		public static IEnumerable<EffectItem> GetUnitsActiveEffects(this IEnumerable<EffectItem> effects)
		{
            foreach (var effect in effects)
            {
                switch (effect.TypeId)
                {
                    case EffectTypeId.SectorDefensePowerBonus:
                    case EffectTypeId.UserAttackPowerBonus:
                    case EffectTypeId.UserDefensePowerBonus:
                    case EffectTypeId.UserAttackAndDefensePowerBonus:
                        yield return effect;
                        break;

                    // MoneyConsumptionReduce is shown only when the new resource boosts feature is
                    // on and static data has at least one resource-consumption item. The && keeps
                    // the static data lookup from running while the feature is off.
                    case EffectTypeId.MoneyConsumptionReduce:
                        if (AppModel.Settings.Features.NewResourceBoostsEnabled
                            && StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.ResourceConsumptionItems].Count > 0)
                        {
                            yield return effect;
                        }
                        break;
                }
            }
		}

		public static IEnumerable<EffectItem> GetSectorActiveEffects(this IEnumerable<EffectItem> effects)
		{
			foreach (var effect in effects)
			{
				switch (effect.TypeId)
				{
					case EffectTypeId.UserFullProtection:
						if (AppModel.Settings.Features.FullProtectionEnabled)
						    yield return effect;
						break;
					case EffectTypeId.UserProtectionIntelligence:
						if (AppModel.Settings.Features.IntelligenceProtectionEnabled)
						    yield return effect;
						break;
					// The bunker auto-move effect needs both its feature flag and a black-market
					// effect item of the same type. Any stops at the first match.
					case EffectTypeId.UserAutoMoveTroopsBunker:
						if (AppModel.Settings.Features.UnitAutoHideEnabled && StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.EffectItems].Any(item => item.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker))
						    yield return effect;
						break;
				}
			}
		}

		public static IEnumerable<EffectItem> GetResourcesActiveEffects(this IEnumerable<EffectItem> effects)
		{
			foreach (var effect in effects)
			{
				switch (effect.TypeId)
				{
					case EffectTypeId.LocationFullProtection:
					case EffectTypeId.UraniumMiningBoost:
					case EffectTypeId.TitaniteMiningBoost:
					case EffectTypeId.MoneyMiningBoost:
						yield return effect;
						break;
				}
			}
		}

		/// <summary>
		/// Yields nothing, so MiscItems is always empty.
		/// </summary>
		public static IEnumerable<EffectItem> GetMiscActiveEffects(this IEnumerable<EffectItem> effects)
		{
		    yield break;
		}
    }
}
