/*
 * Offers one fixed black-market effect item as an in-app purchase. The constructor finds the
 * static-data purchase group that contains this item. Initialize resolves the store product and
 * the item to fill the name, price and duration; a disabled feature or a missing product or item
 * sets IsActive false and stops there. Subscribe registers for product, bluelight and normalized
 * updates only while the offer is active. Refresh and RefreshOnNormalized re-check the offer
 * through AttackDefenseBoostItemOfferHelper and update the bluelight points and the countdown.
 * BuyOffer starts the store purchase.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Payments;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
using System.Linq;
using System.Reflection;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class AttackDefenseBoostItemOfferContext : RefreshableContext
	{
		private const BlackMarketItemId ItemBlackMarketTypeId = BlackMarketItemId.EffectUserAttackAndDefensePowerBonus50P7D;
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		protected IapProduct Product;
		/// <summary>
		/// Stays null when static data has no offers or no group lists this item, and is then
		/// passed to the helper as is.
		/// </summary>
		protected PurchaseBlackMarketItemGroupLimit Limit;

		public readonly BoolProperty IsActive = new BoolProperty();
		public readonly StringProperty ItemName = new StringProperty();
		public readonly StringProperty BuyPrice = new StringProperty();
		public readonly StringProperty TimeTillActive = new StringProperty();
		public readonly StringProperty LiveTime = new StringProperty();
		public readonly BoolProperty IsBluelightActive = new BoolProperty();
		public readonly StringProperty BlueLightPoints = new StringProperty();

		public AttackDefenseBoostItemOfferContext()
		{
			var offers = StaticData.Current.GetBlackMarketOffers();
			if (offers != null)
			{
				// Takes the first group whose id list contains the item id, compared as an int.
				Limit = offers.FirstOrDefault(p => p.BlackMarketItemIds.Any(bi => bi == (int)ItemBlackMarketTypeId));
			}
		}

		protected override void Initialize(UserReadGuard user)
		{
			if (!AppModel.Settings.Features.BlackMarket.EffectAttackAndDefensePowerBonusEnabled)
			{
				Log.Warn("Attack and defense power bonus effect is disabled!");
				IsActive.Set(false);
				return;
			}

			// The product is matched by EntityId against the same item id cast to int.
			Product = AppModel.Payments.Products.FirstOrDefault(p => p.EntityId == (int)ItemBlackMarketTypeId);
			if (Product == null)
			{
				Log.ErrorFormat("Product isn't finded for BlackMarketItemId = {0}", BlackMarketItemId.EffectUserAttackAndDefensePowerBonus50P7D);
				IsActive.Set(false);
				return;
			}

			// The store's localized price string is used when present. A null or empty one falls
			// back to Product.Amount formatted by FormatHelper.PriceInUsd.
			var priceString = string.IsNullOrEmpty(Product.Price) ? FormatHelper.PriceInUsd(Product.Amount) : Product.Price;
			BuyPrice.Set(priceString);

			var blackMarketItem = StaticData.Current.BlackMarketData.GetType(BlackMarketItemId.EffectUserAttackAndDefensePowerBonus50P7D);
			if (blackMarketItem == null)
			{
				Log.ErrorFormat("Black market item isn't finded for BlackMarketItemId = {0}", BlackMarketItemId.EffectUserAttackAndDefensePowerBonus50P7D);
				IsActive.Set(false);
				return;
			}

			ItemName.Set(blackMarketItem.Name);
			// TimeSeconds becomes a TimeSpan. For example, 3600 gives one hour, rendered in short
			// format.
			LiveTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(blackMarketItem.EffectData.TimeSeconds), DateFormatModes.Short));

			IsActive.Set(AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user, Limit));
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// BoolProperty is read as a bool here, so if Initialize left the offer inactive,
			// nothing is subscribed.
			if (!IsActive)
			{
				return;
			}

			Subscriber.Enable(AppModel.Payments.OnProductsChange);
			Subscriber.Enable(user.Bluelight.OnChanged);
			Subscriber.Enable(user.Bluelight.OnOpened);
			Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Re-checked on every refresh so that an offer whose limit has ended hides without a
			// new Initialize.
			IsActive.Set(AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user, Limit));

			if (!IsActive)
			{
				return;
			}

			var state = user.Bluelight.GetActive();
			SetBluelightInfo(user, state);

			// Ending with RefreshOnNormalized fills the countdown at once instead of waiting for
			// the next normalized tick.
			RefreshOnNormalized(user);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			IsActive.Set(AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user, Limit));

			if (!IsActive)
			{
				return;
			}

			var endDate = AttackDefenseBoostItemOfferHelper.GetOfferLeftTime(Limit);
			// When the helper returns no time, TimeTillActive keeps its previous text.
			if (endDate != null)
			{
				TimeTillActive.Set(FormatHelper.GetDateTimeString(endDate.Value, DateFormatModes.ThreeValues));
			}
		}

		public void BuyOffer()
		{
			if (!IsActive)
			{
				return;
			}
			
			if (Product == null)
			{
				Log.Error("Payment product is NULL");
				return;
			}
			
			// When the store blocks purchases, an error popup with Continue and Support buttons
			// appears instead, and Support opens the support form.
			if (!AppModel.Payments.CanMakePurchases())
			{
				AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContextState
				{
					Message = Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"),
					Caption = null,
					ErrorData = null,
					ErrorMessageType = ErrorType.Logic,
					Buttons = ErrorDialogResult.Continue | ErrorDialogResult.Support,
					OnDialogResult = result =>
					{
						if (result == ErrorDialogResult.Support)
						{
							AppViewModel.KayakoSupport.OpenSupportForm();
						}
					},
					TimeoutMs = 0
				});

				return;
			}

			AppModel.Payments.PurchaseItem(Product);
		}
		
		private void SetBluelightInfo(UserReadGuard user, BluelightState state)
		{
			var hasState = state != null;
			IsBluelightActive.Set(hasState);

			if (hasState)
			{
				// The points are derived from Product.Amount, so this depends on Initialize having
				// found a product.
				BlueLightPoints.Set(Localizer.Instance.Localize("controls-bluelight-coins", user.Bluelight.GetPointByPrice(Product.Amount)));
			}
		}
	}
}
