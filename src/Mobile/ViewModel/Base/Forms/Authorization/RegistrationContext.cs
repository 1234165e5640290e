/*
 * Backs a registration form with email, password and confirmation fields. Initialize sets the
 * title and a description that joins the info text with the password-rules text, and each Refresh
 * clears the three inputs. OnSend validates the inputs. When every check passes, it sends a
 * ConnectToGlobalIdCmd, and on success it shows a confirmation and returns to the previous form.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Forms.Authorization
{
	public class RegistrationContext : FormContext
	{
		public readonly StringProperty EMail = new StringProperty();
		public readonly StringProperty Password = new StringProperty();
		public readonly StringProperty ConfirmPassword = new StringProperty();
		public readonly StringProperty Description = new StringProperty();

		protected override void Initialize(UserReadGuard user)
		{
			TitleText.SetLocalizedValue("forms-registration-header");
			SetDescription();
		}

		protected override void Refresh(UserReadGuard user)
		{
			EMail.Set(string.Empty);
			Password.Set(string.Empty);
			ConfirmPassword.Set(string.Empty);
		}

		/// <summary>
		/// Called once from Initialize; an override can replace the combined info and
		/// password-rules text.
		/// </summary>
		protected virtual void SetDescription()
		{
			Description.Set(string.Format("{0}\n{1}", Localizer.Instance.Localize("forms-registration-info"), Localizer.Instance.Localize("forms-registration-errorInvalidPass")));
		}

		public void OnSend()
		{
			// Checks run in order and only the first failure is shown. For example, passwords that
			// differ and also fail the password pattern report only the mismatch. Password-related
			// messages add the password-rules line after a newline.
			string error = null;
			if (string.IsNullOrEmpty(EMail.Value))
			{
				error = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
			}
			else if (!AuthenticateCmd.EmailRegex.IsMatch(EMail.Value))
			{
				error = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
			}
			else if (string.IsNullOrEmpty(Password.Value) || string.IsNullOrEmpty(ConfirmPassword.Value))
			{
				error = string.Format("{0}\n{1}", Localizer.Instance.Localize("forms-registration-errorEmptyPass"), Localizer.Instance.Localize("forms-registration-errorInvalidPass"));
			}
			else if (Password.Value != ConfirmPassword.Value)
			{
				error = string.Format("{0}\n{1}", Localizer.Instance.Localize("forms-registration-errorNotSamePass"), Localizer.Instance.Localize("forms-registration-errorInvalidPass"));
			}
			else if (!AuthenticateCmd.PasswordRegex.IsMatch(Password.Value))
			{
				error = string.Format("{0}", Localizer.Instance.Localize("forms-registration-errorInvalidPass"));
			}

			if (!string.IsNullOrEmpty(error))
			{
				AppViewModel.Dialogs.OpenMessageBox(error, DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			}
			else
			{
				// Only the success path is handled here. On failure no message is opened by this
				// code, and nothing stops a second send while the first is pending.
				var cmd = new ConnectToGlobalIdCmd(EMail.Value, Password.Value, true);

				cmd.IfOk(c =>
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-registration-success"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
					AppViewModel.Forms.OpenPrevious();
				}).Execute();
			}
		}
	}
}
