/*
 * Base login flow. StartLogin stores the parameters and calls the OnStartLogin and ChooseAuthWay
 * hooks. ContinueLogin calls ContinueAuth only when no command and no started login exist.
 * RequestRestart restarts through AppViewModel, first stopping a running ComplexCmd and clearing
 * state. The hooks do nothing here.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Gameplay.Login.Cache;
using Assets.Core.ViewModel;
using System.Reflection;

namespace Assets.Core.Model.Gameplay.Login
{
	public class LoginManagerBase : ILoginManager
	{
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	    /// <summary>
	    /// Static, so it is shared by every manager instance.
	    /// </summary>
	    protected static object StartedLogin;
		protected LoginParams LoginParams;
		protected volatile ComplexCmd CurrentCmd;
	    protected StaticDataCache StaticDataCache;
	    protected ManifestCache ManifestCache;

		public void StartLogin(LoginParams loginParams)
		{
			LoginParams = loginParams;

			OnStartLogin();
			ChooseAuthWay();
		}

		public void ContinueLogin(LoginParams loginParams)
		{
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

			if (CurrentCmd != null)
			{
				CurrentCmd.Stop(() =>
				{
					Clear();
					AppViewModel.Restart(loginParams);
				});
				Log.Info("Requesting restart = waiting for ComplexCmd to finish");
			}
            else if (StartedLogin != null)
			{
				Log.Error("Requesting restart = CurrentCmd is null but login has been started");
			}
			else
			{
				AppViewModel.Restart(loginParams);
			}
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
	}
}
