using Assets.Core.Dependencies.Build;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.ViewModel.Common.Managers
{
	/// <summary>
	/// The developer's switches: log in with given credentials, play against another auth server.
	/// </summary>
	public class ConfigManager
	{
		public readonly ForceLoginConfig ForceLoginConfig = new ForceLoginConfig();

		/// <summary>
		/// True once the forced credentials have been made the device's user.
		/// </summary>
		public bool ForceLoggedIn { get; private set; }

		/// <summary>
		/// Makes the forced credentials the user of their cluster when they are complete; false
		/// leaves everything as it was.
		/// </summary>
		public bool ApplyForceLoginIfRequired()
		{
			var user = ForceLoginConfig.TryGetDeviceUser();
			if (user == null)
			{
				return false;
			}
			AppModel.Auth.SetDeviceUser(ForceLoginConfig.ClusterId, user, false);
			ForceLoggedIn = true;
			return true;
		}

		/// <summary>
		/// Selects the auth server by its index in the build settings and logs in anew.
		/// </summary>
		public void ChangeAuthServer(int index)
		{
			BuildSettings.AuthSettings.CurrentIndex = index;
			AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Default());
		}
	}
}
