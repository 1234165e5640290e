/*
 * Opens the attack/defense boost offer popup when AttackDefenseBoostItemOfferHelper reports the
 * offer active. At priority 1000 it is tried first in the default queue.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public class AutoOpenAttackDefenseBoostItemPopupQuery : AutoOpenPopupQuery
    {
        public AutoOpenAttackDefenseBoostItemPopupQuery() : base(PopupType.AttackDefenseBoostItemOfferPopup, 1000)
        {
        }

        protected override bool TryOpenImpl(UserReadGuard user)
        {
            if (AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user) == false)
                return false;

            AppViewModel.Popups.Open(PopupType.AttackDefenseBoostItemOfferPopup);

            return true;
        }
    }
}
