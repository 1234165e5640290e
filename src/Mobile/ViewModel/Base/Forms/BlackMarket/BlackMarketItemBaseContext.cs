/*
 * Shared base for black market item rows. Set copies a Parameters object into fields, looks up the
 * user's price for the item and marks the row dirty for a later Refresh. Subclasses override the
 * buy, use and buy-and-use hooks, which the public OnBuy, OnUse and OnBuyAndUse entry points
 * dispatch to. Subclasses can also call CheckDiscountAndGetActualPrice, which shows a discounted
 * price next to the original one. That method also subscribes to normalization ticks so the
 * discount flag clears once the discount expires.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketItemBaseContext : RefreshableContext, ISettableContext<BlackMarketItemBaseContext.Parameters>
	{
		public readonly BoolProperty IsOwnItem = new BoolProperty();
		public readonly BoolProperty IsExpirable = new BoolProperty();
		public readonly BoolProperty StorageVisibility = new BoolProperty();
		public readonly BoolProperty IsLastInList = new BoolProperty();
		public readonly BoolProperty StorageUseButtonVisibility = new BoolProperty(true);
		public readonly BoolProperty IsActivationInProgress = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
		public readonly IntProperty Amount = new IntProperty();
		public readonly IntProperty ItemId = new IntProperty();

		protected BlackMarketItem BaseItem;
		protected Resources BaseItemPrice;
		protected int Count;
		protected BlackMarketItemTypeId? ItemKindId;
		protected bool HasInStock;
		protected DateTime? ExpireTime;
		protected int? ExpiredQuantity;
		protected Action OnStateChanged;

		protected Resources OriginalPrice;
		private DateTime? _discountExpirationTime;

		public BlackMarketItemBaseContext()
		{
			
		}

		/// <summary>
		/// BaseItem must be set before the price lookup, because the shop prices that item. The
		/// price context gets the new price immediately. Everything else waits for the Refresh
		/// triggered by MarkAsDirty.
		/// </summary>
		public virtual void Set(Parameters value)
		{
			OnStateChanged = value.StateChangedCallback;
			ExpiredQuantity = value.ExpiredItemCount;
			ExpireTime = value.ExpireTime;
			Count = value.Count;
			BaseItem = value.Item;
			ItemKindId = BlackMarketItemHelper.GetItemType(value.Item);

			IsOwnItem.Set(value.IsOwnItem);
			IsExpirable.Set(value.IsExpirable);
			ItemId.Set(value.ItemId);


			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				BaseItemPrice = user.Shop.GetBlackMarketItemPrice(BaseItem);
			}

			ItemPrice.Set(BaseItemPrice, IsOwnItem);
			IsLastInList.Set(value.IsLastInList);

			MarkAsDirty();
		}

		/// <summary>
		/// Stock and storage visibility follow the amount: both are true only when the amount is
		/// above zero.
		/// </summary>
		protected void SetAmount(int amount)
		{
			HasInStock = amount > 0;
			StorageVisibility.Set(HasInStock);
			Amount.Set(amount);
		}

		/// <summary>
		/// The discount flag is never shown for owned items. For troops, the original price comes
		/// from the troop type's static price if one exists. Otherwise it is rebuilt from the
		/// discounted gold. For example, 80 gold at a 20 percent discount gives 80 * 100 / 80 =
		/// 100. Other items use BaseItem.OriginalPrice and show no discount without one. The expiry
		/// timer starts only while the flag is still set.
		/// </summary>
		protected void CheckDiscountAndGetActualPrice(UserReadGuard user, StaticDiscountTypeId type, Resources price = null, int? troopId = null)
		{
			var discount = user.GlobalEvents.StaticDiscounts.Get(type);
			ItemPrice.HasDiscount.Set(discount != null && !IsOwnItem);
			if (discount == null)
			{
				return;
			}
			var origPrice = new Resources();

			if (troopId != null && price != null)
			{
				origPrice = price;
				var type1 = troopId;
				var troopsType = StaticData.Current.BlackMarketData.TroopTypes.FirstOrDefault(t => ((int)t.TroopsTypeId) == type1);
				OriginalPrice = troopsType != null ? troopsType.Price : Resources.FromGoldMoney(Math.Round(price.GoldMoney * 100 / (100 - discount.Value), MidpointRounding.ToEven));
			}
			else if (BaseItem.OriginalPrice != null)
			{
				OriginalPrice = BaseItem.OriginalPrice;
				origPrice = BaseItemPrice;
			}
			else
			{
				ItemPrice.HasDiscount.Set(false);
				return;
			}
			ItemPrice.Set(origPrice, IsOwnItem, OriginalPrice);
			if (!ItemPrice.HasDiscount)
			{
				return;
			}

			_discountExpirationTime = discount.ExpirationTime;
			Subscriber.EnableOnNormalized(user);
		}

		/// <summary>
		/// On each normalization tick, the discount expiry is compared with normalized time. Once
		/// it passes, the subscription stops and the discount flag is cleared, so this runs at most
		/// once after expiry.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if (_discountExpirationTime == null)
			{
				Subscriber.DisableOnNormalized();
				return;
			}
			var timeLeft = _discountExpirationTime - user.Normalization.Time;
			if (timeLeft.Value.TotalSeconds <= 0)
			{
				Subscriber.DisableOnNormalized();
				_discountExpirationTime = null;
				ItemPrice.HasDiscount.Set(false);
			}
		}

		protected virtual void BuyItem()
		{
		}

		protected virtual void BuyAndUseItem()
		{
		}

		protected virtual void UseItem()
		{
		}

		/// <summary>
		/// This does nothing until Set has given the row an item. For items priced in black
		/// crystals, the popup gets the absolute rounded price shown in ItemPrice rather than
		/// BaseItemPrice. All other items pass the base price unchanged.
		/// </summary>
		protected void OpenBuyingConfirmationPopup(Action callBack, Action<bool> callBackWithValue = null)
		{
			if (BaseItem == null)
			{
				return;
			}

			MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
			{
				Price = BaseItemPrice.BlackCrystals > 0 ? Resources.FromType(ResourceTypeId.BlackCrystals, Math.Abs((int) ItemPrice.Price)) : BaseItemPrice,
				BuyingItem = BaseItem,
				OnOkCallback = callBack,
				OnCallbackWithBool = callBackWithValue
			});
		}

		public class Parameters
		{
			public int Count;
			public bool IsOwnItem;
			public bool IsExpirable;
			public int? ExpiredItemCount;
			public bool IsLastInList;

			private int? _id;

			/// <summary>
			/// When no id was assigned, this reads the item's id, or -1 without an item, and caches
			/// it on first read. An explicit set overrides the cached value.
			/// </summary>
			public int ItemId
			{
				get
				{
					if (!_id.HasValue)
					{
						_id = Item != null ? Item.Id : -1;
					}
					return _id.Value;
				}
				set { _id = value; }
			}

			public BlackMarketItem Item;
			public DateTime? ExpireTime;
			public Action StateChangedCallback;
			public SceneObjectType Type;

			public Parameters(int count)
			{
				Count = count;
			}
		}

		public void OnBuy()
		{
			BuyItem();
		}

		public void OnBuyAndUse()
		{
			BuyAndUseItem();
		}

		public void OnUse()
		{
			UseItem();
		}
	}
}
