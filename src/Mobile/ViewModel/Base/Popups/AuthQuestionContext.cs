namespace Assets.Mobile.ViewModel.Base.Popups
{
	using System;
	using Assets.Core.Model.Gameplay.Login;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;

	/// <summary>
	/// Shows a login question with up to three option buttons; options past the third are never
	/// displayed.
	/// </summary>
	public class AuthQuestionContext : AlertBaseContext<AuthQuestionContext.State>
	{
		#region Constructors and Destructors

		public AuthQuestionContext()
		{
		}
		
		#endregion

		protected override void Set()
		{
			// Without state or question params nothing is updated, so message and buttons keep
			// their previous text.
			if (CurrentState == null || CurrentState.QuestionParams == null)
				return;

			if (CurrentState.QuestionParams.TextData != null && CurrentState.QuestionParams.TextData.Text != null)
				Message.Set(CurrentState.QuestionParams.TextData.Text);

			// A button with no matching option gets empty text.
			UpdateButtonText(FirstButtonText, GetOptionByIndex(0));
			UpdateButtonText(SecondButtonText, GetOptionByIndex(1));
			UpdateButtonText(ThirdButtonText, GetOptionByIndex(2));
		}
		
		#region Callbacks

		/// <summary>
		/// Callback for first button. Should be overriden in inherited context.
		/// </summary>
		public override void FirstButtonClickCallback()
		{
			// If the button has no option, the popup only closes and OnOptionSelected is not
			// called.
			SelectOption(GetOptionByIndex(0));
			ClosePopup();
		}

		/// <summary>
		/// Callback for second button. Should be overriden in inherited context.
		/// </summary>
		public override void SecondButtonClickCallback()
		{
			SelectOption(GetOptionByIndex(1));
			ClosePopup();
		}

		/// <summary>
		/// Callback for third button. Should be overriden in inherited context.
		/// </summary>
		public override void ThirdButtonClickCallback()
		{
			SelectOption(GetOptionByIndex(2));
			ClosePopup();
		}
		
		/// <summary>
		/// Callback which is fired in case when player wants to close alert window.
		/// </summary>
		public override void CancelAlert()
		{
			// A non-cancellable alert ignores cancel and stays open until an option is chosen.
			if (!IsCancellable)
				return;

			ClosePopup();
		}

		#endregion

		private QuestionOption GetOptionByIndex(int index)
		{
			if (CurrentState == null || CurrentState.QuestionParams == null || CurrentState.QuestionParams.Options == null)
				return null;

			var options = CurrentState.QuestionParams.Options;
			// An out-of-range index returns null instead of throwing.
			if (index >= 0 && index < options.Count)
				return options[index];

			return null;
		}

		public void SelectOption(QuestionOption option)
		{
			if (option == null)
				return;

			if (CurrentState != null && CurrentState.OnOptionSelected != null)
				CurrentState.OnOptionSelected(option);
		}

		private static void UpdateButtonText(StringProperty buttonText, QuestionOption option)
		{
			if (buttonText == null)
				return;

			if (option != null && option.TextData != null && option.TextData.Text != null)
				buttonText.Set(option.TextData.Text);
			else
				buttonText.Set(string.Empty);
		}

		public class State
		{
			public AskQuestionParams QuestionParams;

			public Action<QuestionOption> OnOptionSelected;
		}
	}
}
