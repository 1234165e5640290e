/*
 * Reports remaining time, progress and price for an action, each read through a UserReadGuard; the
 * time and the progress may be null.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel{
	public interface IProgressInfo{
		TimeSpan? GetLeftTime(UserReadGuard user);
		int? GetProgress(UserReadGuard user);
		Resources GetPrice(UserReadGuard user);
	}
}
