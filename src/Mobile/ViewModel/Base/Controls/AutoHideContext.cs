/*
 * Shows the time left on the user's active auto-move-troops-to-bunker effect, and whether the
 * control to buy or prolong it appears. Subscribe listens for effect changes when the feature is
 * on. It adds per-tick normalized updates only while an effect is running and display is allowed.
 * AllowToShowAutohide has to be set before subscription, because Subscribe reads it.
 * RefreshAutohide updates the timer on each tick and drops the tick subscription once the time
 * runs out.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using System;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class AutoHideContext : RefreshableContext
	{
		public readonly StringProperty AutohideTimer = new StringProperty();
		public readonly BoolProperty AutoHideIsActive = new BoolProperty();
		public readonly BoolProperty ShowAutohide = new BoolProperty();

		private UserRef<EffectItem> _effect;
		private bool _allowed;
		/// <summary>
		/// Records whether tick updates were subscribed, meaning an effect was running at Subscribe
		/// time.
		/// </summary>
		private bool _isActiveAutoHide;
		
		public void AllowToShowAutohide(bool allowed)
		{
			_allowed = allowed;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			if (AppModel.Settings.Features.UnitAutoHideEnabled)
			{
				Subscriber.Enable(user.Effect.OnEffectsChanged);
			}
			
			_isActiveAutoHide = GetAutoHideDuration(user).TotalSeconds > 0;
			
			if (_isActiveAutoHide && _allowed)
			{
				Subscriber.EnableOnNormalized(user);
			}
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (!AppModel.Settings.Features.UnitAutoHideEnabled || _allowed == false)
			{
				ShowAutohide.Set(false);
				return;
			}

			// An effect that started after subscription has no tick updates yet. Resubscribing
			// lets Subscribe see it and start them.
			if (GetAutoHideDuration(user).TotalSeconds > 0 && _isActiveAutoHide == false)
			{
				MarkAsDirtyAndResubscribe();
				return;
			}
		
			_effect = UserRef.Make(user, user.Effect.GetActiveEffect(EffectTypeId.UserAutoMoveTroopsBunker, user.Id));

			if (_effect.IsNull)
			{
				ShowAutohide.Set(BlackMarketItemHelper.IsAutoHideProlongable(user));
			}

			RefreshAutohide(user);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			RefreshAutohide(user);
		}
		
		private void RefreshAutohide(UserReadGuard user)
		{
			var time = GetAutoHideDuration(user);
			bool canShow = time.TotalSeconds > 0;
			ShowAutohide.Set(canShow || BlackMarketItemHelper.IsAutoHideProlongable(user));
			AutoHideIsActive.Set(canShow);
			AutohideTimer.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.ThreeValues));

			// Stops ticks and clears the flag when time is up, so a later effect triggers the
			// resubscribe path in Refresh.
			if (time.TotalSeconds <= 0)
			{
				Subscriber.DisableOnNormalized();
				_isActiveAutoHide = false;
			}
		}

		private static TimeSpan GetAutoHideDuration(UserReadGuard user)
		{
			var item = user.Effect.GetActiveEffect(EffectTypeId.UserAutoMoveTroopsBunker, user.Id);
			if (item == null || item.ActiveState == null) return TimeSpan.Zero;

			// If Until is 10:05 and the server time is 10:00, the result is five minutes. A past
			// Until gives a negative span, which every caller treats as inactive through its
			// greater-than-zero check.
			return item.ActiveState.Until - AppModel.ServerTime.UtcNow;
		}

		public void OnAutoHide()
		{
			AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, Popups.BuyAndUseItemPopup.BuyAndUseItemParamsBuilder.Build(EffectTypeId.UserAutoMoveTroopsBunker));
		}
	}
}
