/*
 * Shows whether the user is still under novice protection and counts down the time until it ends.
 * Initialize reads the protection flag once. Subscribe asks for normalized-time updates only when
 * that flag is set. RefreshOnNormalized then recomputes the time left on each update, and once it
 * runs out it clears the flag and stops the updates.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Model.Common.Localization;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class BeginnerUserControlContext : RefreshableContext
    {
        public readonly BoolProperty IsBeginnerUser = new BoolProperty();
        public readonly StringProperty TimeToDisableDome = new StringProperty();

        public BeginnerUserControlContext() 
        {
        }

        protected override void Initialize(UserReadGuard user)
        {
            bool isUnderProtecion = user.Experience.IsUserUnderNoviceProtection();

            IsBeginnerUser.Set(isUnderProtecion);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            if (IsBeginnerUser)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (IsBeginnerUser)
            {
                // Protection ends SkilledUserDays after registration, measured against normalized
                // time. Example: registered 2 days ago with 7 skilled days gives 5 days left.
                var timeLeft =
                    user.Stats.RegistratinTime.AddDays(StaticData.Current.SkilledUserDays) - user.Normalization.Time;

                if(timeLeft > TimeSpan.Zero)
                {
                    // Seconds are dropped, so only days, hours and minutes are formatted.
                    TimeToDisableDome.Set(FormatHelper.GetDateTimeString(new TimeSpan(timeLeft.Days, timeLeft.Hours, timeLeft.Minutes, 0), DateFormatModes.Short, false, false, false, false));
                    return;
                }

                // Time has run out, so the control hides and falls through to stop further
                // updates.
                IsBeginnerUser.Set(false);
            }

            // Also reached when the user was never a beginner, so no updates stay active.
            Subscriber.DisableOnNormalized();
        }

        public void OnClickCallback()
        {
            // A single OK button with a red button color, showing the localized description.
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-beginnerUserControl-description"),
                                                DialogResult.Ok,
                                                true,
                                                null, null, null, false, ButtonColor.Red);
        }
    }
}
