using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public class AutoOpenOfferPopupQuery : AutoOpenPopupQuery
    {
        public AutoOpenOfferPopupQuery() : base(PopupType.OfferPopup, 100)
        {
        }

        /// <summary>
        /// Requires triggers to be enabled, plus a promotion that is both flagged active and not
        /// read yet.
        /// </summary>
        protected override bool TryOpenImpl(UserReadGuard user)
        {
            if (AppModel.Triggers.Enabled == false)
                return false;

            var promotion = user.Triggers.GetActivePromotion();

            if (promotion == null || !promotion.IsActive || promotion.State != TriggerPromotionStateId.NotRead)
                return false;

            AppViewModel.Popups.Open(PopupType.OfferPopup, promotion);

            return true;
        }
    }
}
