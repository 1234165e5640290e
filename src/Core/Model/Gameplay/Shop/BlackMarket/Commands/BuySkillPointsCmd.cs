/*
 * Buys skill points for black crystals. The constructor fixes the total price once, as the
 * per-point crystal price from static data times count. Validate checks that the balance covers
 * that price. PreEdit charges it and adds count points, and Undo refunds it and subtracts the same
 * count. Edit and the full-refresh path only raise a notification.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuySkillPointsCmd : UserEditCmd<int, Void>
    {
        readonly Resources _price;

        public BuySkillPointsCmd(int count = 1)
        {
            // Example: a per-point price of 50 with count 3 gives 150 black crystals. Later
            // changes to static data do not affect an instance that is already built.
            _price = Resources.FromBlackCrystals(StaticData.Current.BlackMarketData.SkillPointBlackCrystalPrice * count);

            EventCategory = EventCategory.Shop;
            // count becomes the input, so the points added in PreEdit match the price computed
            // above.
            Init("BlackMarket.BuySkillPoints", count);
        }

        protected override void Validate(UserReadGuard user, int count)
        {
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy offer");
        }

        protected override void PreEdit(UserEditGuard user, int count)
        {
            user.Resources.Substract(_price);
            user.Skills.Points += count;
        }

        protected override void Edit(UserEditGuard user, int input, Void output)
        {
            Notify(user, input);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, int input, Void output)
        {
            Notify(user, input);
        }

        protected override bool Undo(UserEditGuard user, int count)
        {
            user.Resources.Add(_price);
            user.Skills.Points -= count;

            return false;
        }

        void Notify(UserEditGuard user, int input)
        {
            user.Notifications.BlackMarketSkillPoinsBought();
        }
    }
}
