/*
 * Base for main-scene pack buttons. Subclasses report the pack count, whether any pack is new, and
 * the nearest end time. This class turns those into visibility, the HasNew and Amount values, and
 * a countdown text.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
	public abstract class PackButtonContext : MainUiButtonContext
	{
		public readonly BoolProperty HasNew = new BoolProperty ();

		public override void Set(UserReadGuard user)
		{
			base.Set(user);

			// Icon details are only filled in when the button ended up visible after base.Set.
			if(IsVisible)
				SetIconInfo(user);
		}
		
		protected abstract void SetPacksInfo (UserReadGuard user, ref bool hasNew, ref int count);
		protected abstract DateTime? GetClosestTime (UserReadGuard user);

		protected override bool GetVisibility(UserReadGuard user)
		{
			var hasNew = false;
			var count = 0;
			
			SetPacksInfo(user, ref hasNew, ref count);

			// Zero packs hides the button, and HasNew and Amount are then left at their previous
			// values.
			var isvisible = count >= 1;
			
			if (isvisible == false)
				return false;
			
			HasNew.Set(hasNew);
			Amount.Set(count);
			return true;
		}
		
		protected override string GetTimerText (UserReadGuard user)
		{
			if (IsVisible == false)
				return string.Empty;
			
			var closestTime = GetClosestTime(user);
			if (!closestTime.HasValue)
				return string.Empty;

			// If the end time is 12:05 and it is now 12:00, the text shows 5 minutes. If the end
			// time has already passed, the context is marked dirty and the text is empty.
			if (closestTime.HasValue && closestTime.Value >= user.Normalization.Time) {
				var toEndTime = closestTime - user.Normalization.Time;
				return GetTime (toEndTime);
			}
			else {
				MarkAsDirty ();
				return string.Empty;
			}
		}

		protected virtual void SetIconInfo (UserReadGuard user)
		{
			//virtual. nothing do
		}
	}
}
