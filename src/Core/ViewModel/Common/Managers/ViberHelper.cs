/*
 * Wraps Viber social login for view code, keeping logged-in state in a lazily created property
 * whose changes are queued onto a named event. Login only signs in, while LoginAndConnect also
 * blocks the UI and then either binds the Viber account to the current game user through
 * ConnectToViberCmd or checks the existing binding. When the server reports that the Viber account
 * belongs to another user, Rebound offers an account-selection popup. OnReboundOptionSelected then
 * opens a confirmation popup for the chosen account.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Viber;
using Assets.Core.Model.Common.SocialInteraction.Viber.Commands;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Core.Model.Common.Events;

namespace Assets.Core.ViewModel.Common.Managers
{
	public class ViberHelper
	{
		/// <summary>
		/// Option id of the cancel choice added in Rebound; OnReboundOptionSelected ignores options
		/// carrying it.
		/// </summary>
		private const int Cancel = 2;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private BoolProperty _inited;

		private BoolProperty _loggedIn;

		/// <summary>
		/// Both this and LoggedIn call Init first, so reading either one sets up the state lazily.
		/// </summary>
		public EventNoExcept LoggedInEvent
		{
			get
			{
				this.Init();
				return _event;
			}
		}

		public ReadProperty<bool> LoggedIn
		{
			get
			{
				this.Init();
				return this._loggedIn;
			}
		}

		public bool IsAvailable
		{
			get
			{
				return AppModel.Social.Viber.IsAvailableFeature;
			}
		}

		/// <summary>
		/// True only if the logged-in flag is set and the Viber id bound to the current user equals
		/// the signed-in Viber account's id; any missing piece gives false.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				var currentUser = AppModel.Auth.GetCurrent();
				if (currentUser == null || currentUser.ViberCredentials == null || AppModel.Social.Viber.AccountInfo == null)
				{
					return false;
				}
				return this.LoggedIn && currentUser.ViberCredentials.UserId == AppModel.Social.Viber.AccountInfo.Id;
			}
		}


		private EventNoExcept _event;

		private void Init()
		{
			if (_event == null)
				_event = new EventNoExcept("ViberHelper.LoggedIn");

			if (this._loggedIn == null)
			{
				// _loggedIn must be assigned before the subscription below, because LoggedInEvent
				// calls Init again and the already-set field keeps that nested call from creating
				// a second property.
				this._loggedIn = new BoolProperty(AppModel.Social.Viber.IsLoggedIn);
				this._loggedIn.OnChange += this.LoggedInEvent.Enqueue;
			}
			if (this._inited == null)
			{
				this._inited = new BoolProperty(false);
				// The starting value may be read before Viber has finished initializing, so it is
				// read again once initialization completes.
				AppModel.Social.Viber.PerformAfterInit(() =>
				{
					this._inited.Set(true);
					this._loggedIn.Set(AppModel.Social.Viber.IsLoggedIn);
				});
			}
		}

		public void Login(Action onSuccess = null, Action onError = null)
		{
			this.Init();
			// When Viber is not installed, a localized message is shown and onError runs at once,
			// without any login attempt.
			if (!AppModel.Social.Viber.IsInstalled)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("viber-error-notInstalled"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
				if (onError != null)
				{
					onError();
				}
				return;
			}
			AppModel.Social.Viber.Login(delegate(bool success, string error)
			{
				this._loggedIn.Set(success);
				if (success)
				{
					if (onSuccess != null)
					{
						onSuccess();
					}
				}
				else if (!string.IsNullOrEmpty(error))
				{
					// With an error text, onError is deferred until the message box closes; with
					// none, it runs immediately.
					AppViewModel.Dialogs.OpenMessageBox(error, DialogResult.Ok, false, delegate
					{
						if (onError != null)
						{
							onError();
						}
					}, null, null, false, ButtonColor.Red);
				}
				else if (onError != null)
				{
					onError();
				}
			}, false);
		}

		public void LoginAndConnect()
		{
			this.Init();
			if (!AppModel.Social.Viber.IsInstalled)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("viber-error-notInstalled"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
				return;
			}
			// Blocks the UI until LoginCallback or Rebound unblocks it; the not-installed case
			// above returns before blocking.
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
			AppModel.Social.Viber.Login(delegate(bool success, string error)
			{
				if (success)
				{
					string boundViberId = null;
					var currentUser = AppModel.Auth.GetCurrent();
					if (currentUser != null && currentUser.ViberCredentials != null)
					{
						boundViberId = currentUser.ViberCredentials.UserId;
					}
					// No Viber id is bound to this user yet, so the account is bound on the
					// server.
					if (string.IsNullOrEmpty(boundViberId))
					{
						this.Connect();
					}
					else if (!AppModel.Social.Viber.AccountInfo.Id.Equals(boundViberId))
					{
						LoginCallback(false, Localizer.Instance.Localize("forms-settings-profile-accountBoundToOtherViber"));
					}
					else
					{
						LoginCallback(true, null);
					}
				}
				else
				{
					this.LoginCallback(false, error);
				}
			}, true);
		}

		public void Logout()
		{
			this.Init();
			this._loggedIn.Set(false);
			AppModel.Social.Viber.Logout();
		}

		public void TryInviteFriend(ViberNote note, Action callback)
		{
			bool canInvite;
			using (var userReadGuard = AppModel.ReadUser())
			{
				// Inviting is allowed when no next-invitation time is set or that time lies before
				// the user's normalized time; otherwise an alert shows the note and callback is
				// not called.
				canInvite = !note.NextInvitationAvaliable.HasValue || note.NextInvitationAvaliable.Value < userReadGuard.Normalization.Time;
			}
			if (!canInvite)
			{
				AppViewModel.Alerts.Open(PopupType.ViberInvitationAlertPopup, note);
				return;
			}
			if (callback != null)
			{
				callback();
			}
		}

		private void Connect()
		{
			var cmd = new ConnectToViberCmd(null, true);
			cmd.IfOk(delegate(WrapperCmd<Assets.Core.Model.Network.GameServer.Void, ConnectToViberCmd.Output> wrapper)
			{
				var command = (ConnectToViberCmd)wrapper;
				// A non-null result error carries the other user that owns this Viber account, and
				// Rebound offers that user as a choice.
				var error = command.ResultDto.Error;
				if (error != null)
				{
					this.Rebound(error);
					return;
				}
				this.LoginCallback(true, Localizer.Instance.Localize("forms-settings-profile-viberConnected"));
			}).IfError(delegate()
			{
				this.LoginCallback(false, null);
			}).Execute();
		}

		private void Rebound(ConnectToViberCmd.ConnectViberAccountError error)
		{
			// The Viber login itself succeeded, so the flag is set true before the player picks an
			// account.
			this._loggedIn.Set(true);
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
			int? currentClusterId = AppModel.Auth.GetCurrentClusterId();
			if (!currentClusterId.HasValue)
			{
				AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
				ViberHelper.Log.Error("ViberHelper.Rebound() Error: ClusterId is null");
				return;
			}
			DeviceUser currentUser = AppModel.Auth.GetCurrent();
			if (currentUser == null || currentUser.Credentials == null)
			{
				AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
				ViberHelper.Log.ErrorFormat("ViberHelper.Rebound() Error: {0}", (currentUser == null) ? "currentUser is null" : "currentUser.Credentials is null");
				return;
			}
			// Three options: the current user with its bound services, the user from the error
			// (always marked Viber-bound), and Cancel with OptionId Cancel.
			var askQuestionParams = new AskQuestionParams
			{
				SelectAccountData = new AskQuestionSelectAccount
				{
					ClusterId = currentClusterId.Value,
					Title = (LocalizedText)Localizer.Instance.Localize("popups-viberConnection-title"),
					Description = (LocalizedText)Localizer.Instance.Localize("popups-viberConnection-attentionText")
				},
				Options = new System.Collections.Generic.List<QuestionOption>()
				{
					new QuestionOption()
					{
						SelectAccountData = new QuestionOptionSelectAccount   
						{
							UserId = currentUser.Credentials.Id,
							GlobalAccount = (currentUser.GlobalCredentials != null),
							FacebookAccount = (currentUser.FacebookCredentials != null),
							ViberAccount = (currentUser.ViberCredentials != null)
						}
					},
					new QuestionOption
					{
						SelectAccountData = new QuestionOptionSelectAccount
						{
							UserId = error.UserId,
							GlobalAccount = error.BoundToGlobalId,
							FacebookAccount = error.BoundToFacebookId,
							ViberAccount = true
						}
					},
					new QuestionOption
					{
						OptionId = ViberHelper.Cancel,
						TextData = new QuesionOptionText
						{
							Text = (LocalizedText)Localizer.Instance.Localize("global-app_cancel")
						}
					}
				}
			};
			AppViewModel.Popups.Open(PopupType.AccountSelectionPopup, new AccountSelectionContextState
			{
				ClusterId = currentClusterId.Value,
				QuestionParams = askQuestionParams,
				OnOptionSelected = delegate(QuestionOption o, bool b)
				{
					// Both user ids are passed so the handler can tell which account was picked.
					this.OnReboundOptionSelected(o, currentUser.Credentials.Id, error.UserId);
				}
			});
		}

		private void OnReboundOptionSelected(QuestionOption option, long thisUserId, long otherUserId)
		{
			if (option == null || option.OptionId == ViberHelper.Cancel)
			{
				return;
			}
			long userId = option.SelectAccountData.UserId;
			// For ids 10 (this user) and 20 (the other): picking 10 sets SocialUserId from 10 and
			// KnownSocialId from 20, while picking 20 leaves KnownSocialId null.
			AppViewModel.Popups.Open(PopupType.ConfirmFacebookAccountPopup, new ConfirmAccountPopupContextState
			{
				Type = Contextes.States.AccountType.Viber,
				SocialUserId = AuthManager.CreateSocialId(option.SelectAccountData.UserId),
				KnownSocialId = ((userId != thisUserId) ? null : AuthManager.CreateSocialId(otherUserId))
			});
		}

		private void LoginCallback(bool success, string message)
		{
			// Ends LoginAndConnect flows: it stores the result, unblocks the UI, processes pending
			// Viber invites only on success, and shows any non-empty message whether or not the
			// login succeeded.
			this._loggedIn.Set(success);
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
			if (success)
			{
				AppModel.Social.Viber.ProcessInvites();
			}
			if (!string.IsNullOrEmpty(message))
			{
				AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			}
		}
	}
}
