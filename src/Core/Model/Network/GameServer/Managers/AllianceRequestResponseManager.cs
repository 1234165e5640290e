using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Network.GameServer.Managers
{
    /// <summary>
    /// Stamps alliance requests with the known alliance id and revision, and applies alliance
    /// responses to the user model.
    /// </summary>
    public class AllianceRequestResponseManager
    {
        public void InitRequestDto(AllianceRequestDto dto)
        {
            using (UserReadGuard g = AppModel.ReadUser())
            {
                dto.AllianceId = g.Alliance.Id;
                // The known revision lets the server reply without game data when nothing has
                // changed.
                dto.KnownAllianceRevision = g.Alliance.Revision;
            }
        }


        /// <summary>
        /// Returns false only when the response carries no alliance game data. It returns true in
        /// every other case, including an inactive app, a null dto or a user who has left the
        /// alliance.
        /// </summary>
        public bool ProcessResponseDto(AllianceResponseDto dto)
        {
            if (!AppModel.IsActive || dto == null)
                return true;
            
            using (UserEditGuard u = AppModel.EditUser())
            {
                if (!u.Alliance.UserInAlliance)
                {
                    // We got another alliance dto into the queue and processed it, ignore old response
                    return true;
                }

                if (dto.AllianceGameData == null)
                    // There is no changes, skipping further processing
                    return false;

                if (dto.Name != null)
                    u.Alliance.Name = dto.Name;
                u.UpdateOnFullAllianceRefresh(dto);
                u.Alliance.LoadNotes();
                u.Buying.UpdateCityBuyables();

                // The stats are applied after the full refresh and the other updates have run.
                UpdateMembersTroopsStats(u, dto);
                UpdateTowersTroopsStats(u, dto);

                return true;
            }
        }

        private void UpdateMembersTroopsStats(UserEditGuard user, AllianceResponseDto dto)
        {
            if (dto.UserTroopsStats == null)
                return;

            foreach (AllianceMember memberBase in user.Alliance.Membership.Members)
            {
                AllianceUserTroopsStats stats;
                // Members missing from the map keep their previous stats.
                if (dto.UserTroopsStats.TryGetValue(memberBase.UserId, out stats))
                    memberBase.UserTroopsStats = stats;

                // Last-week stats may be absent even when current stats are present.
                if (dto.UserTroopsStatsLastWeek == null)
                    continue;
                if (dto.UserTroopsStatsLastWeek.TryGetValue(memberBase.UserId, out stats))
                    memberBase.UserTroopsStatsLastWeek = stats;
            }
        }

        private void UpdateTowersTroopsStats(UserEditGuard user, AllianceResponseDto dto)
        {
            if (dto.TowerUnitsStats == null)
                return;
            // The tower stats are replaced as a whole, not merged.
            user.Alliance.Towers.TowerUserTroopsStats = dto.TowerUnitsStats;
        }
    }
}
