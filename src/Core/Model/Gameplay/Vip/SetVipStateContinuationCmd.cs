/*
 * Client command that turns continuation of the active VIP state on or off. Validate runs before
 * any edit and rejects users with no VIP data or no active state. It also rejects states started
 * by an item that is missing or has no price for this user. PreEdit then records the old flag so
 * that Undo can put it back.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Vip
{
    public class SetVipStateContinuationCmd : UserEditCmd<SetVipStateContinuationCmd.Input, Void>
    {
        public class Input
        {
            [Json.Json("e")]
            public bool Enabled;
        }

        public SetVipStateContinuationCmd(bool enabled)
        {
            Init(
              method: "EnableVipStateContinuation",
              data: new Input { Enabled = enabled }
            );
        }

        /// <summary>
        /// Holds the flag recorded by PreEdit, so it only has a meaningful value after PreEdit has
        /// run on this instance.
        /// </summary>
        bool _prevState;

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!user.Vip.HasData || user.Vip.ActiveState == null)
            {
                throw new ClientLogicException(ErrorCode.Vip_ThereIsNoActiveState, "There are no active state");
            }

            var activatorId = user.Vip.ActiveState.ActivatorId;
            var activator = StaticData.Current.BlackMarketData.GetType(activatorId);
            // An activator without a price for this user is treated as a bonus item, and its state
            // cannot have continuation changed.
            if (activator == null || activator.GetPrice(user) == null)
            {
                throw new ClientLogicException(ErrorCode.Vip_ThereIsNoActiveState, "The item is bonus");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _prevState = user.Vip.ActiveState.Continue;
            user.Vip.ActiveState.Continue = input.Enabled;
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Vip.ActiveState.Continue = _prevState;
            return false;
        }
    }
}
