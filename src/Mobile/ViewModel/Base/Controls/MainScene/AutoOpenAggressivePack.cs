/*
 * Opens the bank form automatically, at most once, after the player has been in the session for a
 * configured number of minutes and then closes one of a listed set of forms. Initialize records
 * the normalized time at start. Normalization ticks run only when the feature is enabled. Once the
 * delay has passed, the tick subscription is swapped for a static form-state handler. That handler
 * defers to the next frame and opens the bank only if no form is open by then.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Bank;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
	public class AutoOpenAggressivePack : RefreshableContext
	{
		DateTime _appStartTime;
		TimeSpan _requiredTimeFromSessionStart;
		static readonly FormType[] OpenPackOnCloseFormTypes = new FormType[]
		{
			FormType.ViralityForm,
			FormType.GemsForm,
			FormType.BuildingInfoForm,
			FormType.RadarForm,
			FormType.DailyQuestsForm,
			FormType.HospitalForm,
			FormType.VipStatusForm,
			FormType.RatingsForm,
			FormType.BlackMarketForm,
			FormType.SettingsForm
		};

		protected override void Initialize (UserReadGuard user)
		{
			_appStartTime = user.Normalization.Time;
			_requiredTimeFromSessionStart = TimeSpan.FromMinutes (AppModel.Settings.Features.AggressivePacks.SignInDelayMinutes);
		}

		protected override void Subscribe (UserReadGuard user)
		{
			if (AppModel.Settings.Features.AggressivePacks.Enabled)
				Subscriber.EnableOnNormalized ();
		}

		protected override void RefreshOnNormalized (UserReadGuard user)
		{
			var normalizedTime = user.Normalization.Time;
			var time = normalizedTime - _appStartTime;
			// With a 5-minute setting, a tick 3 minutes after start returns here, and a tick at 5
			// minutes or later goes on.
			if (time < _requiredTimeFromSessionStart)
				return;

			AppViewModel.Forms.OnFormStateChanged += OnFormStateChanged;
			Subscriber.DisableOnNormalized ();
		}

		static void OnFormStateChanged (IFormState formState)
		{
			// Only the closing of a listed form matters; opening any form, or closing one not in
			// the list, is ignored.
			if (formState.IsOpened || !OpenPackOnCloseFormTypes.Contains (formState.Type))
				return;

			AppViewModel.CallOnNextFrame (TryOpenPromotionForm);
		}

		static void TryOpenPromotionForm ()
		{
			if (AppViewModel.Forms.FormsCount >= 1)
				return;

			// Unsubscribing before the deposit lookup means that once no form is open, this runs
			// only one time. If there are no first-deposit states, nothing opens and later closes
			// do not try again.
			AppViewModel.Forms.OnFormStateChanged -= OnFormStateChanged;

			using (var user = AppModel.ReadUserOrUseCurrent ()) {
				var dcStates = user.Quests.GetFirstDepositStates ();
				if (dcStates == null || dcStates.Count == 0)
					return;

				// Scroll to the active first deposit if any state's completion has a first-deposit
				// entry marked ShowOnLogin; otherwise scroll to discounts.
				bool hasActive = dcStates.Any (s => {
					var dc = user.Quests.GetCompletion (s, c => c.ByFirstDeposit != null);
					return dc != null && dc.ByFirstDeposit.ShowOnLogin;
				});

				AppViewModel.Forms.Open (FormType.BankForm,
					new BankContext.State (
						scrollTo: hasActive ? BankContext.ScrollToType.ActiveFirstDeposit : BankContext.ScrollToType.Discounts));
			}
		}
	}
}
