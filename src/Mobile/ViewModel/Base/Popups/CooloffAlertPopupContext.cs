/*
 * Shows the cool-off of one location note until it ends. Set fills the city name once. The
 * countdown is recomputed on each normalized tick of the user, and Refresh does the same step at
 * once.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Tells that an alliance city can't be attacked yet and counts down its cool-off; the popup
    /// closes itself when the cool-off is over.
    /// </summary>
    public class CooloffAlertPopupContext : PopupContextRefreshable<LocationNote>
    {
        public readonly StringProperty CityName = new StringProperty();
        public readonly StringProperty CooloffTime = new StringProperty();

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            CityName.Set(CurrentState.Name);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            RefreshOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // No expiration means the cool-off has ended, so ticks are switched off first and then
            // the popup closes.
            var cooloff = user.Alliance.Tactics.GetCooloffExpiration(CurrentState);
            if (!cooloff.HasValue)
            {
                Subscriber.DisableOnNormalized();
                ClosePopup();
                return;
            }

            // The text is derived from the expiration on each pass, so it counts down from tick to
            // tick.
            CooloffTime.Set(TournamentHelper.GetCooloffExpirationText(cooloff));
        }
    }
}
