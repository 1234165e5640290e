/*
 * Asks the server for the session chest prize once the chest timer has run out, and stores the
 * returned prize as the available reward.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;
using Json;


namespace Assets.Core.Model.Gameplay.SessionChest
{
    public class CalculateRewardCmd : UserEditCmd<CalculateRewardCmd.Output>
    {
        public CalculateRewardCmd()
        {
            Init("CalculateReward");
        }

        protected override void Validate(UserReadGuard user)
        {
            // Allowed only when NextChestFinishTime is not after the current normalized time and
            // no reward is stored yet, so a second call for the same chest is refused.
            if (user.SessionChest.NextChestFinishTime > user.Normalization.Time)
            {
                throw new ClientLogicException("Too early to calculate reward");
            }

            if (user.SessionChest.AvailableChestReward != null)
            {
                throw new ClientLogicException("Reward has been calculated already");
            }
        }

        protected override void Edit(UserEditGuard user, Output output)
        {
            user.SessionChest.AvailableChestReward = output.Prize;
        }

        public class Output
        {
            [JsonAttribute("p")]
            public UserPrize Prize;
        }
    }
}
