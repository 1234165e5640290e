/*
 * Runs the in-app rating prompt. The player picks one to five stars, then either rates or rates
 * without review. RateUs logs the rating to analytics, compares it with a configured threshold and
 * stores the outcome in _rateAppOnStore, which the confirmation dialogs that follow depend on.
 * Depending on that outcome, the player is invited to the store or, on the review path, to a
 * support form. Closing without rating counts as a negative result.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
	using Assets.Core.Dependencies.Helpers;
	using Assets.Core.Model;
	using Assets.Core.Model.Common.Analytics;
	using Assets.Core.Model.Common.Analytics.Data;
	using Assets.Core.Model.Common.Localization;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.ViewModel;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Core.ViewModel.Common.Misc;
	using Assets.Core.ViewModel.Common.Navigation;
	using Assets.Mobile.ViewModel.Base.Controls;

	public class AppRatePopupContext : PopupContextRefreshable
	{
		#region Fields

		private const string IOSOperationSystem = "iOS";
		private const string ApplicationRate = "Application rate";
		private const string RateText = "Player rate application";

		/// <summary>
		/// Set by RateUs and read afterwards by OnRate, OnRateWithoutReview and the dialog
		/// callbacks, so RateUs must run first.
		/// </summary>
		private bool _rateAppOnStore;

		public readonly StarsHolderContext StarsContext = new StarsHolderContext();
		public readonly BoolProperty EnableRateButton = new BoolProperty();

		#endregion

		#region Constructors and Destructors

		public AppRatePopupContext()
		{
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// Five stars are set up before the rating handler is attached; the handler is removed
			// again in OnDisabled.
			StarsContext.Init(5, true);
			StarsContext.Rating.OnChange += OnRateChanged;
		}

		protected override void OnDisabled()
		{
			StarsContext.Rating.OnChange -= OnRateChanged;
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Raises the rate changed event.
		/// </summary>
		public void OnRateChanged()
		{
			// The rate button stays disabled until at least one star is chosen, so a rating of 0
			// cannot be submitted.
			EnableRateButton.Set(StarsContext.Rating > 0);
		}

		/// <summary>
		/// Callback for rate button.
		/// </summary>
		public void OnRate()
		{
			RateUs();

			// A rating at or above the threshold leads to the store prompt; a lower one leads to
			// the support feedback prompt instead.
			if (_rateAppOnStore)
				ShowRateConfirmation();
			else
				ShowReviewConfirmation();
		}

		/// <summary>
		/// Callback for rate without review button.
		/// </summary>
		public void OnRateWithoutReview()
		{
			RateUs();

			// Without review, a rating below the threshold ends after logging, with no further
			// dialog.
			if (_rateAppOnStore)
				ShowRateConfirmation();
		}

		/// <summary>
		/// Callback for close button.
		/// </summary>
		public void OnClose()
		{
			// Dismissing the prompt is counted as a negative result before the popup closes.
			AppViewModel.Support.IncreaseNegativeResultsCounter();
			Close(false);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Rate the current app.
		/// </summary>
		private void RateUs()
		{
			ClosePopup();
			AppModel.Analytics.LogEvent(EventCategory.Rate.ToString(), RateText, ApplicationRate, StarsContext.Rating);

			// Defaults to true, so when the Rate feature settings are missing or disabled every
			// rating goes to the store prompt. When enabled with, for example, RateLevel 4,
			// ratings of 4 or 5 go to the store and ratings of 1 to 3 do not.
			_rateAppOnStore = true;
			if (AppModel.Settings.Features.Rate != null && AppModel.Settings.Features.Rate.Enabled)
			{
				var rateLevel = AppModel.Settings.Features.Rate.RateLevel;
				_rateAppOnStore = StarsContext.Rating >= rateLevel;
			}
		}

		/// <summary>
		/// Shows the rate confirmation.
		/// </summary>
		private void ShowRateConfirmation()
		{
			// The Apple store text is used only when the operating system string equals iOS; every
			// other platform gets the Play Store text.
			AppViewModel.Dialogs.OpenMessageBox(!DeviceManager.GetOperatingSystem().Equals(IOSOperationSystem) ? Localizer.Instance.Localize("popups-appRatePopup-rateAppOnPlayStore") : Localizer.Instance.Localize("popups-appRatePopup-rateAppOnAppleStore"), 
			                                    DialogResult.Yes | DialogResult.No, 
			                                    true, 
			                                    result =>
			{
				if (result == DialogResult.Yes)
				{
					// Accepting suppresses the rate alert and opens the store; declining adds a
					// negative result instead of suppressing the alert.
					AppModel.Analytics.LogRateResult(RateType.WentToStoreAfterGoodRate, StarsContext.Rating, _rateAppOnStore);
					AppViewModel.Support.DoNotShowRateAlertAgain();
					AppViewModel.Support.OpenNativeStore();
				}
				else
				{
					AppModel.Analytics.LogRateResult(RateType.ExitAfterGoodRate, StarsContext.Rating, _rateAppOnStore);
					AppViewModel.Support.IncreaseNegativeResultsCounter();
				}
			}, 
			                                    null, 
			                                    null,  
			                                    false, 
			                                    ButtonColor.Red);
		}

		private void ShowReviewConfirmation()
		{
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-appRatePopup-leaveFeedbackViaHelpshift"), 
			                                    DialogResult.Yes | DialogResult.No, 
			                                    true, 
			                                    result =>
			{
				// Unlike the store dialog, either answer here suppresses future rate alerts.
				AppViewModel.Support.DoNotShowRateAlertAgain();

				if (result == DialogResult.Yes)
				{
					AppModel.Analytics.LogRateResult(RateType.WentToSupportAfterBadRate, StarsContext.Rating, _rateAppOnStore);
					AppViewModel.KayakoSupport.OpenSupportForm(null);
				}
				else
				{
					AppModel.Analytics.LogRateResult(RateType.ExitAfterBadRate, StarsContext.Rating, _rateAppOnStore);
				}
			}, 
			                                    null, 
			                                    null,  
			                                    false, 
			                                    ButtonColor.Red);
		}

		#endregion
	}
}
