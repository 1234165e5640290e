/*
 * Entry point for promotion offers, owning the trigger manager and the content cache. Clear resets
 * both of them. Process forwards trigger events for a user only while the feature flag in settings
 * is on.
 */
using Assets.Core.Model.Gameplay.Triggers;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.PromotionOffers
{
    public class PromotionOfferManager
    {
        public readonly TriggerManager Triggers;
        public readonly PromotionContentManager Content;

        public PromotionOfferManager()
        {
            Triggers = new TriggerManager();
            Content = new PromotionContentManager();
        }

        public void Clear()
        {
            Triggers.Clear();
            Content.Clear();
        }

        /// <summary>
        /// Read from settings on every access, so a settings change takes effect on the next call.
        /// </summary>
        public bool Enabled
        {
            get { return AppModel.Settings.Features.PromotionOffers.Enabled; }
        }

        public void Process(UserReadGuard user)
        {
            // A disabled feature makes Process a no-op and sends no trigger events.
            if (!Enabled)
            {
                return;
            }

            Triggers.SendEvents(user);
        }
    }
}
