/*
 * Sends a promotion id to MarkTriggerPromotionRead. Only after the server answers OK does it open
 * an edit guard on the user and mark that promotion as read locally.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Triggers.Commands
{
    public class MarkTriggerPromotionsAsReadCmd : GameCmdNoResult<long>
    {
        private readonly long _promotionId;

        public MarkTriggerPromotionsAsReadCmd(long promotionId)
        {
            _promotionId = promotionId;
            Init("MarkTriggerPromotionRead", _promotionId);
        }

        protected override void OnOk()
        {
            using (var user = AppModel.EditUser())
            {
                user.Triggers.MarkPromotionAsRead(_promotionId);
            }
        }
    }
}
