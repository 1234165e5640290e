/*
 * Drives a Viber login/logout toggle. Refresh reruns on the login event and publishes whether
 * Viber is available and connected. OnClick either starts login and connect, or asks the player to
 * confirm a logout.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class ViberContext : RefreshableContext
	{
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly BoolProperty IsAuthenticated = new BoolProperty();

		public ViberContext()
		{
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(AppViewModel.Viber.LoggedInEvent);
		}

		protected override void Refresh(UserReadGuard user)
		{
			IsAvailable.Set(AppViewModel.Viber.IsAvailable);
			IsAuthenticated.Set(AppViewModel.Viber.IsConnected);
		}

		public void OnClick()
		{
			if (IsAuthenticated)
			{
				Logout();
			}
			else
			{
				AppViewModel.Viber.LoginAndConnect();
			}
		}

		/// <summary>
		/// Logout runs only when the dialog returns Ok; any other result leaves the connection as
		/// it is.
		/// </summary>
		static void Logout()
		{
			AppViewModel.Dialogs.OpenMessageBox(
				Localizer.Instance.Localize("popup-logoutConfirmation-viberLogout"),
				DialogResult.Ok | DialogResult.Cancel, true,
				result =>
				{
					if (result != DialogResult.Ok)
						return;
					AppViewModel.Viber.Logout();
				}, null, null, false, ButtonColor.Red);
		}
	}
}
