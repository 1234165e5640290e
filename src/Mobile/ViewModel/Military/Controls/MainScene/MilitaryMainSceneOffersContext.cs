/*
 * Sets the main scene offer icon id to the promotion's trigger event type and does nothing when
 * the promotion is null.
 */
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene
{
    public class MilitaryMainSceneOffersContext : MainSceneOffersContext
    {
        public MilitaryMainSceneOffersContext()
        {
        }

        protected override void GenerateIconsQueue(UserTriggerPromotion promotion)
        {
            if (promotion == null)
            {
                return;
            }

            // The enum value, cast to int, is used directly as the icon id.
            IconId.Set((int)promotion.TriggerEventType);
        }
    }
}
