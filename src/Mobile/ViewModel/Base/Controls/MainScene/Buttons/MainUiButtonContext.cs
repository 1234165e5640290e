/*
 * Base class for main-scene buttons that share a title, icon index, badge amount, completed
 * marker, visibility flag and countdown text. Derived classes supply the visibility and timer
 * text. Set applies both. Refresh on the normalized tick is enabled only if, at subscription, the
 * button was visible or had timer text. On that tick only the timer text is recomputed.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
	public abstract class MainUiButtonContext: RefreshableContext
	{
		public readonly StringProperty TimerText = new StringProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly IntProperty IconIndex = new IntProperty();
		public readonly IntProperty Amount = new IntProperty();
		public readonly BoolProperty CompletedIconVisibility = new BoolProperty();
		public readonly BoolProperty IsVisible = new BoolProperty();
		
		protected MainUiButtonContext()
		{
		}

		public virtual void Set(UserReadGuard user)
		{
			IsVisible.Set(GetVisibility(user));
			TimerText.Set(GetTimerText(user));
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// Buttons that are hidden and show no timer at subscription time get no periodic timer
			// refresh.
			if(GetVisibility(user) || !String.IsNullOrEmpty(GetTimerText(user)))
				this.Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			TimerText.Set(GetTimerText(user));
		}

		protected virtual Boolean GetVisibility(UserReadGuard user)
		{
			return true;
		}

		/// <summary>
		/// Only spans over one second are formatted, so 0.5 s, zero, negative or null all give an
		/// empty string, which hides the timer.
		/// </summary>
		protected static String GetTime(TimeSpan? time)
		{
			if(time == null)
				return string.Empty;
			if(time.Value.TotalSeconds > 1)
				return FormatHelper.GetDateTimeString(time.Value, DateFormatModes.Short, false, false, false, true);

			return string.Empty;
		}

		protected virtual String GetTimerText(UserReadGuard user)
		{
			return string.Empty;
		}

		public virtual void OnClick()
		{
		}
	}
}
