/*
 * Tells the Viber service that the player is active, at most once per ten minutes across all
 * instances, because the request time is static. The first Initialize sets that time to ten
 * minutes in the past, so the first check sends immediately. Refresh, which reruns on the login
 * event, enables the subscriber's normalized refresh only while Viber is available and connected.
 * RefreshOnNormalized then sends the command once the period has passed.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction.Viber.Commands;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class ViberActiveUserContext : RefreshableContext
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private const int RequestPeriodInSeconds = 10 * 60;
		private static DateTime? _lastRequestTime;

		public ViberActiveUserContext()
		{
		}

		protected override void Initialize(UserReadGuard user)
		{
			if (!_lastRequestTime.HasValue)
			{
				_lastRequestTime = DateTime.UtcNow.AddSeconds(-RequestPeriodInSeconds);
			}
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(AppViewModel.Viber.LoggedInEvent);
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (!AppViewModel.Viber.IsAvailable)
				return;

			if (AppViewModel.Viber.IsConnected)
			{
				Subscriber.EnableOnNormalized();
			}
			else
			{
				Subscriber.DisableOnNormalized();
			}
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			TimeSpan span = _lastRequestTime.Value.AddSeconds(RequestPeriodInSeconds) - DateTime.UtcNow;

			if (span.TotalSeconds <= 0)
			{
				new ViberOnActiveUserCmd()
					.IfOk(cmd =>
					{
						Log.Info("ViberOnActiveUserCmd.Succesfull");
					})
					.IfError(cmd =>
					{
						Log.WarnFormat("ViberOnActiveUserCmd.Request with UserId {0} failed", AppModel.Social.Viber.AccountInfo.Id);
					})
					.Execute();
				// The time is stamped when the command is sent rather than when it answers, so a
				// failed request also waits a full period before the next one.
				_lastRequestTime = DateTime.UtcNow;
			}

		}
	}
}
