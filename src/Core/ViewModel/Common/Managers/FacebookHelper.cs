using System;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Sharing;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using AccountType = Assets.Core.ViewModel.Common.Contextes.States.AccountType;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;

namespace Assets.Core.ViewModel.Common.Managers
{
	/// <summary>
	/// What the screens do with Facebook: sign in, bind the account, share and ask for the friends
	/// permission. The state itself lives in AppModel.Social.Facebook.
	/// </summary>
	public class FacebookHelper
	{
		private const string FriendsPermission = "user_friends";

		private static readonly string[] ReadPermissions = { "public_profile", FriendsPermission, "email" };

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public bool CanUse
		{
			get { return AppModel.Social.Facebook.CanUse; }
		}

		/// <summary>
		/// Signed in to Facebook with the account the current user is bound to.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				var currentUser = AppModel.Auth.GetCurrent();
				if (currentUser == null || currentUser.FacebookCredentials == null || !AppModel.Social.Facebook.IsLoggedIn)
				{
					return false;
				}
				return currentUser.FacebookCredentials.UserId == AppModel.Social.Facebook.UserId;
			}
		}

		/// <summary>
		/// Signs in to Facebook only; onSuccess runs when that worked.
		/// </summary>
		public void Login(Action onSuccess)
		{
			new FacebookLoginCmd(ReadPermissions, false)
				.IfOk(() =>
				{
					if (onSuccess != null)
					{
						onSuccess();
					}
				})
				.Execute();
		}

		/// <summary>
		/// Signs in and binds the Facebook account to the current user. The waiting view stays
		/// blocked until the outcome is known.
		/// </summary>
		public void LoginAndConnect()
		{
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
			var cmd = new LoginAndConnectFacebookCmd();
			cmd.IfFinished(() =>
			{
				AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
				OnConnectFinished(cmd);
			}).Execute();
		}

		public void Logout()
		{
			new FacebookLogoutCmd().Execute();
		}

		/// <summary>
		/// Asks for the permissions the story needs first when they are missing.
		/// </summary>
		public void Share(IShareAction action)
		{
			var missing = action.RequiredPermissions.Where(p => !AppModel.Social.Facebook.HasPermission(p)).ToList();
			if (missing.Count == 0)
			{
				action.GetShareAction()();
				return;
			}
			new FacebookShareLoginCmd(missing)
				.IfOk(() => action.GetShareAction()())
				.Execute();
		}

		/// <summary>
		/// True when the friends permission is there. Otherwise it is asked for and false is
		/// returned; onRefused runs if the user does not grant it.
		/// </summary>
		public bool CheckFacebookPermissions(Action onRefused)
		{
			if (AppModel.Social.Facebook.HasPermission(FriendsPermission))
			{
				return true;
			}
			new RequestFacebookAdditionalPermissionsCmd(new[] { FriendsPermission })
				.IfFinished(() =>
				{
					if (!AppModel.Social.Facebook.HasPermission(FriendsPermission) && onRefused != null)
					{
						onRefused();
					}
				})
				.Execute();
			return false;
		}

		private void OnConnectFinished(LoginAndConnectFacebookCmd cmd)
		{
			Log.InfoFormat("LoginAndConnect: {0}", cmd.Result);
			switch (cmd.Result)
			{
				case LoginAndConnectFacebookCmd.ResultType.SuccessBound:
					ShowMessage(Localizer.Instance.Localize("forms-settings-profile-facebookConnected"));
					break;
				case LoginAndConnectFacebookCmd.ResultType.AlreadyBoundToAnotherId:
				case LoginAndConnectFacebookCmd.ResultType.CanceledRequest:
					ShowMessage(cmd.Message);
					break;
				case LoginAndConnectFacebookCmd.ResultType.ConnectionError:
					ShowMessage(Localizer.Instance.Localize("forms-settings-profile-facebookConnectError"));
					break;
				case LoginAndConnectFacebookCmd.ResultType.NeedsToRebound:
					// The Facebook account belongs to another user: offer to play that one.
					AppViewModel.Popups.Open(PopupType.ConfirmFacebookAccountPopup, new ConfirmAccountPopupContextState
					{
						Type = Contextes.States.AccountType.Facebook,
						SocialUserId = AuthManager.CreateSocialId(cmd.ConnectionError.UserId)
					});
					break;
			}
		}

		private static void ShowMessage(string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			}
		}
	}
}
