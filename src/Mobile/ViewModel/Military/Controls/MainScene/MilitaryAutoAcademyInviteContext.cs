/*
 * Opens the join-academy popup on its own once the player qualifies. Wait and cooldown settings
 * are read in Initialize, and refreshes come from experience changes and normalization. The popup
 * is never shown when the feature is off, the user has an alliance or the academy join is already
 * done, and in that case the normalization subscription is turned off. Below the required level
 * nothing happens. A user never asked before gets the popup once the session wait has passed; a
 * user asked before also needs the cooldown since the last ask to have elapsed.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene
{
	public class MilitaryAutoAcademyInviteContext:RefreshableContext
	{
		private TimeSpan _requiredTimeFromSessionStart;
		private TimeSpan _joinAcademyCooldown;
		/// <summary>
		/// Taken when the context is constructed, so the session wait counts from creation, not
		/// from Initialize.
		/// </summary>
		private readonly DateTime _appStartTime = AppModel.ServerTime.UtcNow;

		protected override void Initialize(UserReadGuard user)
		{
			_requiredTimeFromSessionStart = TimeSpan.FromSeconds(AppModel.Settings.Features.AskJoinAcademyWaitFromSessionStartSeconds);
			_joinAcademyCooldown = TimeSpan.FromHours(AppModel.Settings.Features.AskJoinAcademyCooldownHours);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Experience.OnChanged);
			Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if (!AppModel.Settings.Features.Alliance.AcademyInviteEnabled 
			    || user.Alliance.HasAlliance 
			    || user.RawGameData.CommonData.JoinAcademyCompleted)
			{
				// Only the normalization subscription is turned off; the experience subscription
				// stays on.
				Subscriber.DisableOnNormalized();
				return;
			}
			
			if(user.Experience.Level<AppModel.Settings.Features.AskJoinAcademyUserLevel)return;
			
			if (!user.Alliance.LastJoinAcademyAskTime.HasValue)
			{
				WaitAndExecute();
				return;
			}

			ProccedAcademyInvite(user);
		}
		
		private void WaitAndExecute()
		{
			var now = AppModel.ServerTime.UtcNow;
			// For example, with a 300-second wait, a refresh 301 seconds after construction opens
			// the popup, while one at 200 seconds does nothing.
			if (now - _appStartTime > _requiredTimeFromSessionStart)
			{
				AppViewModel.Popups.Open(PopupType.JoinAcademyPopup);
			}
		}

		private void ProccedAcademyInvite(UserReadGuard user)
		{
			var now = AppModel.ServerTime.UtcNow;
			var fromStart = now - _appStartTime;

			if (user.Alliance.LastJoinAcademyAskTime != null && fromStart > _requiredTimeFromSessionStart)
			{
				// For example, with a 24-hour cooldown and the last ask 25 hours ago, the popup
				// opens; at 23 hours it does not.
				if (now - user.Alliance.LastJoinAcademyAskTime.Value > _joinAcademyCooldown)
				{
					AppViewModel.Popups.Open(PopupType.JoinAcademyPopup);
				}
			}
		}
	}
}
