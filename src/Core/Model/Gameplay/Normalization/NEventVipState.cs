/*
 * Runs when the active VIP period ends, at the end time of the state passed to the constructor,
 * but works on the user's current active state. That state is renewed back to back if continuation
 * is on and its black market activator can be found, priced and paid for. Otherwise it is dropped
 * and acceleration is recomputed.
 */
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Vip.Data;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventVipState : NEvent
    {
        public NEventVipState(VipState state)
            : base(state.EndTime)
        {
        }

        protected override void PostProcess(UserEditGuard user, System.DateTime fromTime)
        {
            var vipState = user.Vip.ActiveState;
            var item = StaticData.Current.BlackMarketData.GetType(vipState.ActivatorId);
            var cost = user.Shop.GetBlackMarketItemPrice(item);

            if (vipState.Continue && item != null && cost != null && user.Resources.IsEnough(cost))
            {
                vipState.StartTime = vipState.EndTime;
                vipState.EndTime = vipState.StartTime.AddSeconds(item.VipActivatorData.DurationSeconds);
                user.Resources.Substract(cost);
            }
            else
            {
                if (AppModel.Settings.Features.IsCheatGrabFixed)
                {
                    var infoPrev = StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel);

                    // With this flag on, a level with a nonzero robbery bonus clears the state
                    // before the robbery date refresh, so the refresh sees no active VIP.
                    if (infoPrev.RobberyCountBonus != 0)
                    {
                        user.Vip.ActiveState = null;
						user.Units.RefreshNextAvailableRobberyDate();
                    }
                }

                user.Vip.ActiveState = null;

                user.ConstructionData.UpdateAcceleration(user, Time);
            }
        }
    }
}
