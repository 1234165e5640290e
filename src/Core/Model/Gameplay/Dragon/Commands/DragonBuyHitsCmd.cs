/*
 * Buys a full refill of dragon hits for gold once none remain. Validate rejects any positive hit
 * count and checks the configured gold price against user resources, storing that price. PreEdit
 * charges it, sets hits to MaxHits and clears the refresh timer, saving the previous values. Undo
 * restores those values and refunds the price.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Dragon.Commands
{
    public class DragonBuyHitsCmd : UserEditCmd<Void>
    {
        private Resources _price;
        private int _prevHits;
        private System.DateTime? _prevHitsRefreshTime;

        public DragonBuyHitsCmd()
        {
            Init("Dragon.BuyHits");
        }

        protected override void Validate(UserReadGuard user)
        {
            // Any positive count is rejected; zero or a negative count passes.
            if (user.Dragon.HitsCount > 0)
            {
                throw new ClientLogicException(ErrorCode.Dragon_CannotBuyHits, "User сan not buy hits while he has them more than 0");
            }

            // The configured price becomes a gold-only Resources value, used by PreEdit and Undo.
            _price = Resources.FromGoldMoney(AppModel.Settings.Features.Dragon.HitsRefreshPrice);

            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy hits");
            }
        }

        protected override void PreEdit(UserEditGuard user)
        {
            _prevHits = user.Dragon.HitsCount;
            _prevHitsRefreshTime = user.Dragon.HitsRefreshTime;

            user.Resources.Substract(_price);

            user.Dragon.HitsCount = AppModel.Settings.Features.Dragon.MaxHits;
            // Clearing the refresh time drops any pending timed refill, since hits are already
            // full.
            user.Dragon.HitsRefreshTime = null;

            user.Dragon.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user)
        {
            user.Resources.Add(_price);

            user.Dragon.HitsCount = _prevHits;
            user.Dragon.HitsRefreshTime = _prevHitsRefreshTime;

            user.Dragon.OnChanged.Enqueue();
            return false;
        }
    }
}
