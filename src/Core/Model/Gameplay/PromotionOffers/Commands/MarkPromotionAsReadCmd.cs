/*
 * Sends the MarkOfferRead command with one offer id; when the call succeeds, OnOk marks that offer
 * read in the user's promotion model under an edit guard and queues a change notification.
 */
namespace Assets.Core.Model.Gameplay.PromotionOffers.Commands
{
    using Assets.Core.Model.Network.GameServer;
    using System.Runtime.CompilerServices;

    public class MarkPromotionAsReadCmd : GameCmdNoResult<long>
    {
        private readonly long _offerId;

        public MarkPromotionAsReadCmd(long offerId)
        {
            this._offerId = offerId;
            base.Init("MarkOfferRead", this._offerId);
        }

        protected override void OnOk()
        {
            using (UserEditGuard guard = AppModel.EditUser())
            {
                guard.Promotions.MarkOfferAsRead(this._offerId);
                guard.Promotions.OnChanged.Enqueue();
            }
        }
    }
}
