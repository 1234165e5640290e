/*
 * Shows one account option in the selection popup: either a new-account prompt or the existing
 * user's note, plus flags for linked accounts. Set expects the option's SelectAccountData to be
 * present. OnClick only raises OnSelection, and the parent decides selection through
 * SetIsSelected.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Popups.AccountSelectionPopup
{
	public class AccountSelectionItemContext : SimpleContext, ISettableContext<AccountSelectionItemContext.Params>
	{
		#region Public fields

		public readonly BoolProperty IsSelected = new BoolProperty();
		public readonly BoolProperty IsUserExist = new BoolProperty();
		public readonly BoolProperty UserHasAlliance = new BoolProperty();

		public readonly UserNoteContext User = new UserNoteContext();
		public readonly StringProperty NewUserText = new StringProperty();

		public readonly BoolProperty UserHasFacebook = new BoolProperty();
		public readonly BoolProperty UserHasBraredexId = new BoolProperty();
		public readonly BoolProperty UserHasViber = new BoolProperty();

		#endregion

		public QuestionOption Option { get; private set; }

		/// <summary>
		/// Hooked by the parent popup when it creates the item; a click with no handler does
		/// nothing.
		/// </summary>
		public Action<AccountSelectionItemContext> OnSelection;

		public AccountSelectionItemContext()
		{
		}

		#region ISettableContext implementation

		public void Set(Params value)
		{
			Option = value.Option;

			// A null option leaves all displayed properties as they were.
			if (Option == null)
				return;

			if (Option.SelectAccountData.CreateNew)
			{
				// The option's own text wins; the localized prompt is used only when that text is
				// null.
				NewUserText.Set(Option.SelectAccountData.Text ??  Core.Model.Common.Localization.Localizer.Instance.Localize("forms-accountSelectionItem-newUserAvaliable"));
				SetUser(null, 0);
			}
			else
			{
				NewUserText.Set(String.Empty);
				SetUser(value.Note, value.ClusterId);
			}

			UserHasFacebook.Set(Option.SelectAccountData.FacebookAccount);
			UserHasBraredexId.Set(Option.SelectAccountData.GlobalAccount);

			// Without Viber available the flag is not touched and keeps its previous value.
			if (AppViewModel.Viber.IsAvailable)
			{
				UserHasViber.Set(Option.SelectAccountData.ViberAccount);
			}
		}

		#endregion

		#region Set state

		public void SetIsSelected(bool selected)
		{
			IsSelected.Set(selected);
		}

		#endregion

		#region Actions

		public void OnClick()
		{
			if (OnSelection != null) OnSelection(this);
		}

		#endregion

		#region Private methods

		private void SetUser(UserNote note, int clusterId)
		{
			if (note != null)
			{
				IsUserExist.Set(true);
				User.SetStatic(note, clusterId);
				// Any non-null AllianceId counts as membership.
				UserHasAlliance.Set(note.AllianceId != null);
			}
			else
			{
				IsUserExist.Set(false);
				// A null note, as for new accounts or unmatched options, clears the user view.
				User.Set((UserNote)null);
				UserHasAlliance.Set(false);
			}
		}

		#endregion

		#region Internal struct

		/// <summary>
		/// Carries what Set needs; Note may be null, and ClusterId is passed with it to the user
		/// note context.
		/// </summary>
		public class Params
		{
			public QuestionOption Option { get; set; }
			public UserNote Note { get; set; }
			public int ClusterId { get; set; }
		}

		#endregion
	}
}
