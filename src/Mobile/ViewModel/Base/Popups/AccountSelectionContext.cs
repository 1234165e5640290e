/*
 * Backs a popup that lets the user choose among account options on one server cluster. Set fills
 * the titles, server info and incognito switch from the popup state, then FillCollection fetches
 * user notes for the account options and builds one item context per option. Item clicks update a
 * single selected option. The main action reports that option, the additional action or cancel
 * reports the option without account data, and a failed fetch reports an error. Whichever comes
 * first closes the popup, and _resultSelected keeps later actions from reporting again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Popups.AccountSelectionPopup;

namespace Assets.Mobile.ViewModel.Base.Popups
{
	public class AccountSelectionContext : PopupContext<AccountSelectionContextState>
	{
		#region Public fields

		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly StringProperty MainActionText = new StringProperty();
		public readonly StringProperty AdditionalActionText = new StringProperty();

		public readonly BoolProperty HasServerInfo = new BoolProperty();
		public readonly BoolProperty IncognitoIsSupported = new BoolProperty();

		public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
		public readonly SwitchButtonContext IncognitoOn = new SwitchButtonContext();

		public readonly BoolProperty IsLoading = new BoolProperty();

		public readonly ContextList<AccountSelectionItemContext> Accounts = new ContextList<AccountSelectionItemContext>();

		#endregion

		#region Static fields

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Fields

		/// <summary>
		/// Option of the last clicked item; it stays null until a click, and while null it blocks
		/// the main action.
		/// </summary>
		private QuestionOption _selectedOption;

		/// <summary>
		/// First option lacking SelectAccountData, or null if every option has it; that null is
		/// then what the additional action reports.
		/// </summary>
		private QuestionOption _additionalOption;

		/// <summary>
		/// Set by the first of the main action, the additional action or a fetch error, so only one
		/// result is reported.
		/// </summary>
		private bool _resultSelected;

		#endregion

		public AccountSelectionContext()
		{
		}

		#region Set context

		protected override void Set()
		{
			// Each failed check logs and returns, leaving the texts and the account list unset.
			if (CurrentState.QuestionParams == null)
			{
				Log.Error("QuestionParams is null!");
				return;
			}

			if (CurrentState.QuestionParams.SelectAccountData == null)
			{
				Log.Error("SelectAccountData is null!");
				return;
			}

			if (CurrentState.QuestionParams.Options == null || CurrentState.QuestionParams.Options.Count == 0)
			{
				Log.Error("List of servers in state is null or empty!");
				return;
			}

			Title.Set(CurrentState.QuestionParams.SelectAccountData.Title);
			Description.Set(CurrentState.QuestionParams.SelectAccountData.Description);
			IncognitoIsSupported.Set(CurrentState.ShowIncognitoMode);
			IncognitoOn.Set(CurrentState.IncognitoModeEnabled);

			var cluster = AppModel.Auth.GetCluster(CurrentState.ClusterId);

			if (cluster != null)
			{
				HasServerInfo.Set(true);
				ServerInfo.Set(cluster);
			}
			else
			{
				HasServerInfo.Set(false);
			}

			FillCollection(CurrentState.QuestionParams.Options);

			MainActionText.SetLocalizedValue("global-app_ok");
			_additionalOption = CurrentState.QuestionParams.Options.FirstOrDefault(option => option.SelectAccountData == null);
			if (_additionalOption != null && _additionalOption.TextData != null)
			{
				AdditionalActionText.Set(_additionalOption.TextData.Text);
			}
			else
			{
				AdditionalActionText.SetLocalizedValue("global-app_cancel");
			}
		}

		private void FillCollection(IEnumerable<QuestionOption> options)
		{
			IsLoading.Set(true);

			// Only options with account data get a row; the social ids built from their user ids
			// form the request.
			var userOptions = options.Where(o => o.SelectAccountData != null).ToList();
			var cmd = new UserGetNotesCmd(userOptions.Select(o => AuthManager.CreateSocialId(o.SelectAccountData.UserId)),
				false);

			// The request goes to the popup's cluster without the session and with the error popup
			// disabled; errors go to OnCmdError.
			cmd.SetCluster(CurrentState.ClusterId).IgnoreSession().DisableErrorPopup().IfOk(delegate(IGameCmd c)
			{
				UserGetNotesCmd cnd = (UserGetNotesCmd)c;
				var result = cnd.Response.Dto;

				IsLoading.Set(false);
				SetAccounts(userOptions, result != null ? result.Notes : null, CurrentState.ClusterId);
			}).IfError(OnCmdError).Execute();
		}

		private void SetAccounts(List<QuestionOption> options, List<UserNote> notes, int clusterId)
		{
			// Notes are matched to options by social id; when the reply has no notes, every item
			// gets a null note and shows as having no user.
			Accounts.GetSetter(options.Select(o => new AccountSelectionItemContext.Params
			{
				Option = o,
				Note = notes != null ? notes.Find(n => n.SocialId == AuthManager.CreateSocialId(o.SelectAccountData.UserId)) : null,
				ClusterId = clusterId
			})).Set<AccountSelectionItemContext>(() =>
			{
				var context = new AccountSelectionItemContext();
				context.OnSelection += OnItemChangeSelection;
				return context;
			});
		}

		private void OnItemChangeSelection(AccountSelectionItemContext selectedAccount)
		{
			_selectedOption = selectedAccount.Option;
			UpdateSelection();
		}

		private void UpdateSelection()
		{
			foreach (AccountSelectionItemContext account in Accounts)
			{
				// Compares by reference, so only items holding the chosen option are marked and
				// all others are cleared.
				account.SetIsSelected(account.Option == _selectedOption);
			}
		}


		private void OnCmdError()
		{
			if (_resultSelected) return;
			_resultSelected = true;

			if (CurrentState.OnErrorCallback != null)
				CurrentState.OnErrorCallback();

			ClosePopup();
		}

		#endregion

		#region Actions

		public void OnMainAction()
		{
			if (_selectedOption == null)
			{
				// A missing selection shows an error message and keeps the popup open; the result
				// guard below is not consumed.
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("forms-accountSelection-serverSelectionError"),
					DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);

				return;
			}

			if (_resultSelected) return;
			_resultSelected = true;

			if (CurrentState.OnOptionSelected != null)
			{
				// The second argument is true when the incognito switch is off.
				CurrentState.OnOptionSelected(_selectedOption, !IncognitoOn.IsOn.Value);
			}
			ClosePopup();
		}

		public void OnAdditionalAction()
		{
			if (_resultSelected) return;
			_resultSelected = true;

			if (CurrentState.OnOptionSelected != null)
			{
				CurrentState.OnOptionSelected(_additionalOption, !IncognitoOn.IsOn.Value);
			}
			ClosePopup();
		}

		public void OnCancel()
		{
			// Cancel reports the same option as the additional action.
			OnAdditionalAction();
		}

		#endregion
	}
}
