/*
 * Bulk game state of an alliance. It groups appearance, membership, diplomacy, towers,
 * achievements, messages, academy, permissions, missions, chat, city, tactics and help data.
 * Update refreshes it from another instance in two ways. Plain fields and some sub-objects are
 * replaced by reference, while membership, known alliances, permissions, missions, towers and city
 * go through UpdatableUtils.Update with the edit guard. Change events for chat rooms, the
 * alliance, city, tactics and help are queued at the end of every call.
 */
using System;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceGameData : IUpdatable<AllianceGameData>
    {
        #region Data

        [Json("r")]
        public long Revision;

        [Json("d")]
        public bool DeletionInProgress;

        [Json("c")]
        public bool DeletionCannotBeCancelled;

        [Json("b")]
        public DateTime? CreationTime;

        [Json("e")]
        public DateTime? DeletionTime;

        [Json("a")]
        public AllianceAppearanceData AppearanceData;

        [Json("m")]
        public AllianceMembershipData MembershipData;

        [Json("x")]
        public AllianceDiplomacyData DiplomacyData;

        [Json("w")]
        public KnownAllianceData KnownAllianceData;

        [Json("t")]
        public AllianceTowerData TowerData;

        [Json("h")]
        public AllianceAchievementData AchievementData;

        [Json("y")]
        public AllianceMessageData MessageData;

        [Json("n")]
        public AllianceAcademyData AcademyData;

        [Json("p")]
        public AlliancePermissionData PermissionData;

        [Json("k")]
        public AllianceMissionData MissionData;

        [Json("q")]
        public AllianceChatData ChatData;

        [Json("i")]
        public AllianceCityData AllianceCityData;

        [Json("td")]
        public AllianceTacticsData TacticsData;

        [Json("f")]
        public AllianceHelpData HelpData;

        #endregion

        #region Constructor

        public AllianceGameData()
        {
        }

        #endregion

        #region Update

        public void Update(UserEditGuard user, AllianceGameData other)
        {
            Revision = other.Revision;
            DeletionInProgress = other.DeletionInProgress;
            DeletionCannotBeCancelled = other.DeletionCannotBeCancelled;
            CreationTime = other.CreationTime;
            DeletionTime = other.DeletionTime;
            // These assignments share other's objects with this instance rather than copying them,
            // so later edits to those objects are seen through both.
            AppearanceData = other.AppearanceData;
            DiplomacyData = other.DiplomacyData;
            AchievementData = other.AchievementData;
            MessageData = other.MessageData;
            AcademyData = other.AcademyData;
            ChatData = other.ChatData;
            TacticsData = other.TacticsData;
            HelpData = other.HelpData;

            // These six fields are routed through UpdatableUtils.Update with the guard.
            // Membership, known alliance, permission, mission and tower data each implement
            // IUpdatable with their own Update methods.
            UpdatableUtils.Update(user, ref MembershipData, other.MembershipData);
            UpdatableUtils.Update(user, ref KnownAllianceData, other.KnownAllianceData);
            UpdatableUtils.Update(user, ref PermissionData, other.PermissionData);
            UpdatableUtils.Update(user, ref MissionData, other.MissionData);
            UpdatableUtils.Update(user, ref TowerData, other.TowerData);
            UpdatableUtils.Update(user, ref AllianceCityData, other.AllianceCityData);

            // These five events are queued on every call, whether or not any value differs, and
            // only after every field above has been assigned.
            user.Alliance.Chat.OnRoomsChanged.Enqueue();
            user.Alliance.OnChanged.Enqueue();
            user.Alliance.City.OnChanged.Enqueue();
            user.Alliance.Tactics.OnChanged.Enqueue();
            user.Alliance.Help.OnChanged.Enqueue();
        }

        public int CalcHash()
        {
            return 0;
        }

        #endregion
    }


}
