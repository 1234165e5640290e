/*
 * Claims the calculated session chest prize. PreEdit grants it at once and counts the chest; the
 * server reply then sets the next finish time and the next available reward. Undo restores the
 * reward, reverses the grant using the state GivePrize returned, and lowers the count again.
 */
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Utils;
using Json;
using System;


namespace Assets.Core.Model.Gameplay.SessionChest
{
    public class ClaimSessionChestRewardCmd : UserEditCmd<ClaimSessionChestRewardCmd.Output>
    {
        public class Output
        {
            [JsonAttribute("n")]
            public DateTime NextChestFinishTime;

            [JsonAttribute("p")]
            public UserPrize Prize;
        }

        private UserPrize _chestReward;
        private RewardUndoState _chestRewardState;

        public ClaimSessionChestRewardCmd()
        {
            Init("ClaimReward");
        }

        protected override void Validate(UserReadGuard user)
        {
            // Needs the timer to have run out and a reward from CalculateRewardCmd to be present.
            if (user.SessionChest.NextChestFinishTime > user.Normalization.Time)
            {
                throw new ClientLogicException("Too early to claim reward");
            }
            if (user.SessionChest.AvailableChestReward == null)
            {
                throw new ClientLogicException("Reward not calculated");
            }
        }

        protected override void PreEdit(UserEditGuard user)
        {
            _chestReward = user.SessionChest.AvailableChestReward;
            _chestRewardState = user.Shop.GivePrize(_chestReward);
            ++user.SessionChest.CompletedChestCount;
        }

        protected override void Edit(UserEditGuard user, Output output)
        {
            user.SessionChest.NextChestFinishTime = output.NextChestFinishTime;
            // The server's prize replaces the claimed one. _chestReward still holds the claimed
            // prize, which is what Notify reports.
            user.SessionChest.AvailableChestReward = output.Prize;
            Notify(user);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, Output output)
        {
            Notify(user);
        }

        protected override bool Undo(UserEditGuard user)
        {
            user.SessionChest.AvailableChestReward = _chestReward;

            user.Shop.UndoGivePrize(_chestRewardState, _chestReward);

            --user.SessionChest.CompletedChestCount;

            // Returns the LevelUp flag that GivePrize recorded in its undo state.
            return _chestRewardState.LevelUp;
        }

        private void Notify(UserEditGuard user)
        {
            // Schedules a local notification for the new finish time and reports the claimed
            // prize, not the new one.
            AppModel.LocalNotifications.ScheduleChest(user.SessionChest.NextChestFinishTime);
            user.Notifications.SessionChestReceived(_chestReward);
        }
    }
}
