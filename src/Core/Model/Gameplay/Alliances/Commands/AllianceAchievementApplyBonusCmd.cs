/*
 * Claims the bonus for one alliance achievement. Validate throws, in order, when the user has no
 * achievement list, has no entry for this type or is not in an alliance, or is still in the trial
 * period. Both edit paths only raise the bonus-received notification, through Notify.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Network.GameServer;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceAchievementApplyBonusCmd :
        UserEditCmd<AllianceAchievementTypeId, Void>
    {
        public AllianceAchievementApplyBonusCmd(AllianceAchievementTypeId typeId)
        {
            EventCategory = EventCategory.Alliance;
            Init("AllianceAchievement.ApplyBonus", typeId);
        }

        protected override void Validate(UserReadGuard user, AllianceAchievementTypeId input)
        {
            if (user.Stats.AllianceAchievements == null)
                throw new ClientLogicException(ErrorCode.Alliance_CannotTakeAchievementBonus, "AllianceAchievementsExtended is null");
            var userInfo = user.Stats.AllianceAchievements.FirstOrDefault(a => a.TypeId == input);
            // A missing entry and not being in an alliance share one error code, so the caller
            // cannot tell them apart.
            if (userInfo == null || !user.Alliance.UserInAlliance)
                throw new ClientLogicException(ErrorCode.Alliance_CannotTakeAchievementBonus, "Cannot get bonus");
            // The trial check runs last and has its own error code.
            if (user.Alliance.UserIsTrial)
                throw new ClientLogicException(ErrorCode.Alliance_UserShouldPassTrialPeriod, "User should be in alliance for more then X days");
        }

        protected override void Edit(UserEditGuard user, AllianceAchievementTypeId input, Void output)
        {
            Notify(user, input);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, AllianceAchievementTypeId input, Void output)
        {
            Notify(user, input);
        }

        private void Notify(UserEditGuard user, AllianceAchievementTypeId typeId)
        {
            user.Notifications.AllianceAchievementBonusReceived(typeId);
        }
    }
}
