/*
 * Raid location entry that adds organisation and detail text from the location type, and a
 * description panel that the user toggles. ShowHideDescription shows the panel, resets the tick
 * counter and turns on per-normalization refresh. RefreshOnNormalized then counts ticks and hides
 * the panel again after DescriptionDuration ticks. OnEnabled always starts hidden with ticking
 * off.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Military.Forms.Radar
{
    public class MilitaryRaidLocationContext : RaidLocationContext
    {
        /// <summary>
        /// The value is compared with an int tick counter. With 5, the panel hides on the fifth
        /// normalization tick after it opens.
        /// </summary>
        private const float DescriptionDuration = 5;
        /// <summary>
        /// Reset to 0 only when the description is shown. It is incremented once per normalization
        /// tick.
        /// </summary>
        private int _currentDuration;
        public readonly StringProperty Organisation = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly BoolProperty ShowDescription = new BoolProperty();

        public MilitaryRaidLocationContext()
        {
        }

        protected override void OnEnabled()
        {
            ShowDescription.Set(false);

            // Ticking is not needed while the description is hidden, so it is switched off here.
            Subscriber.DisableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // Pre-increment: after a reset to 0 the calls yield 1, 2, 3, 4, 5, and the fifth call
            // hides the panel.
            if ((++_currentDuration) >= DescriptionDuration)
            {
                ShowDescription.Set(false);

                Subscriber.DisableOnNormalized();
            }
        }

        protected override void SetTypeInfo(RaidLocationType type)
        {
            base.SetTypeInfo(type);

            // Organisation takes the type's short Description, while Description takes the
            // detailed text.
            Organisation.Set(type.Description);
            Description.Set(type.DetailDesctiption);
        }

        public void ShowHideDescription()
        {
            // Flips the current visibility. The BoolProperty is read as a bool here and in the
            // check below.
            ShowDescription.Set(!ShowDescription);

            if (ShowDescription)
            {
                _currentDuration = 0;
                Subscriber.EnableOnNormalized();
            }
            else
            {
                // Hiding by hand also stops the tick countdown, so a later show starts counting
                // from zero.
                Subscriber.DisableOnNormalized();
            }
        }
    }
}
