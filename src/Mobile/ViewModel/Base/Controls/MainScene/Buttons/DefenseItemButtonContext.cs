/*
 * Drives the main-scene button for full user protection. Whenever effects or black market items
 * change, it looks up the active protection effect item, exposes whether one is active, shows its
 * remaining time as short text, and opens the items form on the sector protection category when
 * clicked.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Common;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
	public class DefenseItemButtonContext : MainUiButtonContext
	{
		readonly EffectTypeId[] _effectType = new[] {
			EffectTypeId.UserFullProtection
		};
	
		public readonly BoolProperty IsActivated = new BoolProperty();
		private UserRef<EffectItem> _effectItemRef;

		protected override void Subscribe (UserReadGuard user)
		{
			base.Subscribe(user);

			Subscriber.Enable (user.Effect.OnEffectsChanged);
			Subscriber.Enable (user.BlackMarket.ItemsChanged);
		}

		public override void Set(UserReadGuard user)
		{
			// SetInfo runs before base.Set so _effectItemRef and IsActivated are current by then;
			// GetVisibility reads _effectItemRef.
			SetInfo(user);
			base.Set(user);
		}

		private void SetInfo (UserReadGuard user)
		{
			_effectItemRef = new UserRef<EffectItem>(
				user, 
				BlackMarketItemHelper.GetActiveEffectItem(user, _effectType));

			IsActivated.Set(!_effectItemRef.IsNull);
		}

		protected override bool GetVisibility (UserReadGuard user)
		{
			// Looks for any black market effect item whose effect type is in _effectType.
			var itemOnSale = BlackMarketItemsProvider.ItemsByType(BlackMarketItemTypeId.EffectItems)
			                                   .Any(bmi => bmi.EffectData != null && _effectType.Contains(bmi.EffectData.TypeId));
			
			// The button shows if such an item is on sale or if no protection is active. It hides
			// only when protection is active and nothing matching is sold.
			return itemOnSale || _effectItemRef.IsNull;
		}

		protected override string GetTimerText (UserReadGuard user)
		{			
			var text = BlackMarketItemHelper.GetActiveEffectDurationString(
				user
				,BlackMarketItemTypeId.EffectItems
				,effectTypes:_effectType
				,mode: DateFormatModes.Short);
			return text;
		}

		public override void OnClick ()
		{
			AppViewModel.Forms.Open (FormType.MyItemsForm, new MyItemsBaseContext.State (Categories.ActiveSectorProtectionItems));
		}
	}
}
