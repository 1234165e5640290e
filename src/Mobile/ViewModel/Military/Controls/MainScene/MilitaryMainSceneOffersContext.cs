using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene
{
    public class MilitaryMainSceneOffersContext : MainSceneOffersContext
    {
        public MilitaryMainSceneOffersContext()
        {
        }

        /// <summary>
        /// A null promotion leaves IconId unchanged. Otherwise the icon id is the trigger event
        /// type as an int.
        /// </summary>
        protected override void GenerateIconsQueue(UserPromotionOffer promotion)
        {
            if (promotion == null)
            {
                return;
            }

            IconId.Set((int)promotion.TriggerData.TriggerEventType);
        }
    }
}
