/*
 * Runs the shared login lifecycle. StartLogin stores the parameters and then calls the
 * OnStartLogin and ChooseAuthWay hooks, in that order. ContinueLogin stores new parameters and
 * calls ContinueAuth, but only when CurrentCmd and StartedLogin are both null. Restart requests
 * come either as direct calls or as GlobalEventRestartRequest events handled on the main thread,
 * and both paths reach RequestRestart. Subclasses fill in the virtual hooks, and CurrentCmd and
 * StartedLogin decide whether continuing or restarting is allowed.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.GlobalEvents;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Cache;
using Assets.Core.Model.Gameplay.Login.Commands;
using JetBrains.Annotations;

namespace Assets.Core.ViewModel.Common.Login
{
	public class LoginManagerBase : ILoginManager
	{
		#region Fields

		protected static object StartedLogin;

		protected LoginParams LoginParams;

		protected volatile ComplexCmd CurrentCmd;

		protected StaticDataCache StaticDataCache;

		protected ManifestCache ManifestCache;

		#endregion Fields

		#region Constructors

		public LoginManagerBase()
		{
			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventRestartRequest>("Restart request", RestartRequestReceived);
		}

		#endregion Constructors

		#region Public Methods and Operators
		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		public void StartLogin([NotNull] LoginParams loginParams)
		{
			LoginParams = loginParams;
			OnStartLogin();
			ChooseAuthWay();
		}

		#endregion Public Methods and Operators

		#region Methods

		private void RestartRequestReceived(GlobalEventRestartRequest request)
		{
			RequestRestart(request.LoginParams);
		}

		public void ContinueLogin(LoginParams loginParams)
		{
			// Either marker means a login is already under way, so the call is logged and dropped
			// instead of starting a second flow over the same fields.
			if (CurrentCmd != null || StartedLogin != null)
			{
				Log.Error("Trying continue login when current login != null");
				return;
			}
			LoginParams = loginParams;
			ContinueAuth();
		}

		public void RequestRestart(LoginParams loginParams)
		{
			Log.Info("Requesting restart...");
			// Пока инициализация хоть какого-то из шагов не начата (CurrentCmd == null),
			// можно запустить процесс заново. После создания CurrentCmd уже нельзя.
			// Нужно ждать полной остановки потока логики.
			if (CurrentCmd != null)
			{
				CurrentCmd.Stop(() =>
				{
					// Subclass state is reset inside the stop callback, before
					// AppViewModel.Restart receives the new parameters.
					Clear();
					AppViewModel.Restart(loginParams);
				});
				Log.Info("Requesting restart = waiting for ComplexCmd to finish");
			}
			else if (StartedLogin != null)
			{
				// A login is marked as started but has no command to stop, so the request is only
				// logged and no restart happens.
				Log.Error("Requesting restart = CurrentCmd is null but login has been started");
			}
			else
				AppViewModel.Restart(loginParams);
		}

		protected virtual void OnStartLogin()
		{
		}

		protected virtual void ChooseAuthWay()
		{
		}

		protected virtual void ContinueAuth()
		{
		}

		protected virtual void Clear()
		{
		}

		#endregion Methods
	}
}
