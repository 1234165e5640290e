using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Shield;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.VIPItems;

namespace Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup
{
	/// <summary>
	/// States of the buy-and-use popup for the items an action asks for: daily quest resets,
	/// effect items (auto-hide, shields, power bonuses) and the skill point discard. The item lists
	/// are read at once, so the popup shows the items of the moment it opened.
	/// </summary>
	public static class BuyAndUseItemParamsBuilder
	{
		public static BuyAndUseItemContext.State Build(DailyQuestKind questKind)
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				return Make<BlackMarketResetDailyItemContext>("resetDaily",
					BlackMarketItemsProvider.GetResetDailyItems(user, BlackMarketItemsProvider.State.AllItems, questKind: questKind).ToList());
			}
		}

		public static BuyAndUseItemContext.State Build(EffectTypeId effectType)
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				switch (effectType)
				{
					case EffectTypeId.UserAutoMoveTroopsBunker:
						return Make<BlackMarketAutoHideItemContext>("autoHide",
							BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.AllItems).ToList());
					case EffectTypeId.UserFullProtection:
					case EffectTypeId.UserProtectionIntelligence:
						return Make<BlackMarketShieldItemContext>("shield",
							BlackMarketItemsProvider.GetShieldItems(user, BlackMarketItemsProvider.State.AllItems)
								.Where(p => p.Item.EffectData.TypeId == effectType).ToList());
					default:
						return Make<BlackMarketIncreasePowerItemContext>("increasePower",
							BlackMarketItemsProvider.GetEffectItems(user, BlackMarketItemsProvider.State.AllItems, null, true, effectType).ToList());
				}
			}
		}

		public static BuyAndUseItemContext.State BuildForDiscardSkills()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				return Make<BlackMarketVipItemContext>("discardSkills",
					BlackMarketItemsProvider.GetSkillDiscardItems(user, BlackMarketItemsProvider.State.AllItems, true).ToList());
			}
		}

		/// <summary>
		/// The texts are those of the item kind, e.g. "popups-useItemConfirmationPopup-shield-title".
		/// </summary>
		private static BuyAndUseItemContext.State Make<T>(string kind, List<BlackMarketItemBaseContext.Parameters> items)
			where T : BlackMarketItemBaseContext, new()
		{
			return new BuyAndUseItemContext.BlackMarketItemState<T>
			{
				Items = items,
				Header = Localizer.Instance.Localize("popups-useItemConfirmationPopup-" + kind + "-title"),
				Description = Localizer.Instance.Localize("popups-useItemConfirmationPopup-" + kind + "-description")
			};
		}
	}
}
