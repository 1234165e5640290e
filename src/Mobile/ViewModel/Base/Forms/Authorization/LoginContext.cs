/*
 * Drives a form that either signs in with an email account or links the game to one, chosen by
 * State.ShowState. Refresh picks the texts for that mode and clears both inputs. OnActionClick
 * validates the inputs and hands off to PerformAuthAction, which blocks overlapping requests
 * through _commandStarted, logs out of advertising, then runs either the link command or a logoff
 * followed by a login restart. OnRestorePassword asks for a forgot-password link and opens it with
 * Application.OpenURL.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Mobile.ViewModel.Base.Forms.Authorization
{
	public class LoginContext : FormContext<LoginContext.State>
	{
		public class State
		{
			public enum Operation
			{
				LoginWithAccount,
				LinkAccount
			}
			public Operation ShowState;
		}
	
		public readonly StringProperty FirstDescription = new StringProperty();
		public readonly StringProperty SecondDescription = new StringProperty();
		public readonly StringProperty EMail = new StringProperty();
		public readonly StringProperty Password = new StringProperty();
		public readonly StringProperty ActionText = new StringProperty();

		/// <summary>
		/// Set when a command starts and cleared in that command's IfFinished callback. Taps made
		/// while a request is in flight are ignored.
		/// </summary>
		private volatile bool _commandStarted;

		/// <summary>
		/// Becomes true only after a successful link and is not reset anywhere here.
		/// </summary>
		public bool IsLinked { get; private set; }

		protected override void Refresh(UserReadGuard user)
		{
			if (CurrentState.ShowState == State.Operation.LoginWithAccount)
			{
				FirstDescription.SetLocalizedValue("forms-login-loginTopDescription");
				SecondDescription.SetLocalizedValue("forms-login-loginBottomDescription");
				TitleText.SetLocalizedValue("forms-signIn-header");
				ActionText.SetLocalizedValue("forms-signIn-signIn");
			}
			else
			{
				FirstDescription.SetLocalizedValue("forms-login-linkTopDescription");
				SecondDescription.SetLocalizedValue("forms-login-linkBottomDescription");
				TitleText.SetLocalizedValue("forms-signIn-linkHeader");
				ActionText.SetLocalizedValue("forms-signIn-link");
			}

			// Both inputs are emptied on every refresh, so earlier credentials are not shown
			// again.
			EMail.Set(string.Empty);
			Password.Set(string.Empty);
		}

		public void OnActionClick()
		{
			string error = null;
			// The checks run in order and only the first failure is reported: empty email, then
			// bad email format, then empty password.
			if (string.IsNullOrEmpty(EMail.Value))
			{
				error = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
			}
			else if (!AuthenticateCmd.EmailRegex.IsMatch(EMail.Value))
			{
				error = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
			}
			else if (string.IsNullOrEmpty(Password.Value))
			{
				error = Localizer.Instance.Localize("forms-registration-errorEmptyPass");
			}

			if (!string.IsNullOrEmpty(error))
			{
				AppViewModel.Dialogs.OpenMessageBox(error, DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			}
			else
			{
				PerformAuthAction(CurrentState.ShowState);
			}
		}

		public void OnRestorePassword()
		{
			new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ForgotPassword).IfOk(cmd =>
			{
				var command = (GetActionLinkCmd) cmd;
				UnityEngine.Application.OpenURL(command.Link);
			}).Execute();
		}

		private void PerformAuthAction(State.Operation operation)
		{
			// An earlier link or login is still pending, so this request is dropped.
			if (_commandStarted)
			{
				return;
			}

			_commandStarted = true;
			// The advertising logout happens before either command, whatever that command's
			// outcome.
			AppModel.Advertising.Logout();

			if (operation == State.Operation.LinkAccount)
			{
				StartLinkCommand();
			}
			else
			{
				StartAuthComamnd();
			}
		}

		private void StartLinkCommand()
		{
			// On success this marks the form as linked, shows a confirmation and returns to the
			// previous form.
			new ConnectToGlobalIdCmd(EMail.Value, Password.Value, false).IfOk(cmd =>
			{
				IsLinked = true;
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-signIn-linkSuccess"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
				AppViewModel.Forms.OpenPrevious();
			}).IfFinished(cmd => _commandStarted = false).Execute();
		}

		private void StartAuthComamnd()
		{
			var cmd = new LogoffCmd();

			cmd.IfOk(c =>
			{
				// Runs only after logoff succeeds. The restart carries the email and the MD5 hash
				// of the password as global login parameters, not the plain password.
				var pass = SignatureUtils.GetMd5Hash(Password.Value);
				AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Global(EMail.Value, pass, null));
			});

			cmd.IfFinished(c =>
			{
				_commandStarted = false;
			});

			cmd.Execute();
		}
	}
}
