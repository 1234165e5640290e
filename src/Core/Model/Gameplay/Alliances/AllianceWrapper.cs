/*
 * Keeps the user's current alliance loaded and in step with the server, and exposes writable,
 * typed views of its sections. RefreshAlliance compares the loaded alliance's id with the user's
 * stored alliance id to decide whether to fetch a new alliance (InitAlliance), drop the loaded
 * one, or request a refresh (UpdateAlliance). Only one of these commands runs at a time, tracked
 * in _cmd, and each kind of request is throttled by a tick-count stamp. A fetched alliance arrives
 * in GetAlliance, which builds an Alliance from the response, merges it into the model,
 * initializes the nested wrappers and requests missing notes. Update applies pushed data to an
 * alliance that is already loaded, limiting known-alliance data to what the member's diplomatic
 * rights allow.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Gameplay.Alliances
{
    public class AllianceWrapper : AllianceWrapperReadOnly
    {
        /// <summary>
        /// Cooldown in milliseconds, measured as a difference of Environment.TickCount values,
        /// between two init requests or between two refresh requests.
        /// </summary>
        public const int AllianceRefreshTimeOut = 30000;

        /// <summary>
        /// The alliance command currently in flight, or null; while it is set, RefreshAlliance does
        /// nothing, and each command's IfFinished callback resets it. It is volatile so that a
        /// reset made by the callback is seen by later reads on other threads.
        /// </summary>
        private volatile Assets.Core.Model.Network.GameServer.IGameCmd _cmd = null;

        /// <summary>
        /// TickCount at the last refresh request; the initial Int32.MaxValue makes the first
        /// cooldown check fail, so the first request goes out.
        /// </summary>
        private volatile System.Int32 _allianceRefreshTimeMs = Int32.MaxValue;

        private volatile System.Int32 _allianceInitTimeMs = Int32.MaxValue;

        public AllianceWrapper(Assets.Core.Model.Gameplay.Users.User user, UserWrapper wrapper) : 
                base(user, wrapper)
        {
        }

        public void Update(Assets.Core.Model.Gameplay.UserEditGuard user, 
            Assets.Core.Model.Network.GameServer.Dto.AllianceResponseDto dto)
        {
            // Pushed data is ignored until an alliance is loaded.
            if (Alliance == null)
                return;

            Alliance.GameData.Update(user, dto.AllianceGameData);
            this.UpdateKnownAllianceData(user, dto.KnownAllianceData);

            AppModel.Chat.UpdateAllianceRoomIds();
        }

        private void UpdateKnownAllianceData(UserEditGuard user, KnownAllianceData data)
        {
            if (data == null) return;
            // Members without diplomatic rights, and users with no current member record, get the
            // reduced view built below.
            var canMakeDiplomaticDecision = user.Alliance.CurrentMember != null
                && user.Alliance.CurrentMember.CanMakeDiplomaticDecision;
            if (Alliance.GameData.KnownAllianceData == null)
            {
                // On first arrival the data is stored as given, with no filtering by rights.
                user.Alliance.SetKnownAllianceData(data);
            }
            else
            {
                // Without diplomatic rights, pending requests are replaced with an empty list
                // rather than kept.
                Alliance.GameData.KnownAllianceData.KnownAllianceRequests = !canMakeDiplomaticDecision
                                                                                ? new System.Collections.Generic.
                                                                                      List<KnownAllianceRequest>()
                                                                                : data.KnownAllianceRequests;
                Alliance.GameData.KnownAllianceData.Proposal = data.Proposal;
                if (canMakeDiplomaticDecision)
                {
                    Alliance.GameData.KnownAllianceData.KnownAlliances = data.KnownAlliances;
                }
                else
                {
                    System.Collections.Generic.List<KnownAlliance> newKnownAlliances =
                        new System.Collections.Generic.List<KnownAlliance>();
                    // Only alliances with an active state are kept, and their initiating and
                    // terminating states are cleared on the incoming objects themselves. For
                    // example, of three entries where only one has an ActiveState, one remains,
                    // holding only its active state.
                    foreach (KnownAlliance ka in data.KnownAlliances)
                        if (ka.ActiveState != null)
                        {
                            ka.InitiatingState = null;
                            ka.TerminatingState = null;
                            newKnownAlliances.Add(ka);
                        }
                    Alliance.GameData.KnownAllianceData.KnownAlliances = newKnownAlliances;
                }
            }
        }


        /// <summary>
        /// Each typed accessor casts the base member, so the base class must hold the writable
        /// wrapper type; any other type throws InvalidCastException.
        /// </summary>
        public MembershipWrapper Membership
        {
            get { return (MembershipWrapper)base.Membership; }
        }

        public AlliancePermissionWrapper Permissions
        {
            get { return (AlliancePermissionWrapper)base.Permissions; }
        }

        public AllianceTowerWrapper Towers
        {
            get { return (AllianceTowerWrapper)base.Towers; }
        }

        public AllianceMissionWrapper Missions
        {
            get { return (AllianceMissionWrapper)base.Missions; }
        }

        public AllianceChatWrapper Chat
        {
            get { return (AllianceChatWrapper)base.Chat; }
        }

        public AllianceCityWrapper City
        {
            get { return (AllianceCityWrapper)base.City; }
        }

        public Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceTacticsWrapper Tactics
        {
            get { return (Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceTacticsWrapper)base.Tactics; }
        }

        public Assets.Core.Model.Gameplay.Alliances.Help.AllianceHelpWrapper Help
        {
            get { return (Assets.Core.Model.Gameplay.Alliances.Help.AllianceHelpWrapper)base.Help; }
        }
        

        /// <summary>
        /// These pass through to the user's alliance record, which RefreshAlliance also reads when
        /// no alliance is loaded.
        /// </summary>
        public System.Nullable<System.Int64> UserAllianceId
        {
            get { return UserAllianceData.AllianceId; }
            set { UserAllianceData.AllianceId = value; }
        }

        public System.Nullable<AllianceMemberRankId> UserRankId
        {
            get { return UserAllianceData.RankId; }
            set { UserAllianceData.RankId = value; }
        }

        public System.Int32 TowerUpdatesToday
        {
            get { return UserAllianceData.TowerUpdatesToday; }
            set { UserAllianceData.TowerUpdatesToday = value; }
        }


        /// <summary>
        /// These pass through to the loaded alliance and throw NullReferenceException if none is
        /// loaded.
        /// </summary>
        public System.String Name
        {
            get { return Alliance.Name; }
            set { Alliance.Name = value; }
        }

        public System.Boolean DeletionInProgress
        {
            get { return Alliance.GameData.DeletionInProgress; }
            set { Alliance.GameData.DeletionInProgress = value; }
        }

        public System.Nullable<System.DateTime> DeletionTime
        {
            get { return Alliance.GameData.DeletionTime; }
            set { Alliance.GameData.DeletionTime = value; }
        }


        public void AddUserInvitation(UserAllianceInvitation invitation)
        {
            UserAllianceData.Invitations.Add(invitation);
        }

        public void RemoveUserInvitation(System.Int64 allianceId)
        {
            // Removes every entry for that alliance id; if nothing matches, the list is left
            // unchanged.
            UserAllianceData.Invitations.RemoveAll(i => i.AllianceId == allianceId);
        }

        public void AddUserRequest(UserAllianceRequest request)
        {
            UserAllianceData.Requests.Add(request);
        }

        public void RemoveUserRequest(System.Int64 allianceId)
        {
            UserAllianceData.Requests.RemoveAll(r => r.AllianceId == allianceId);
        }

        public void SetKnownAllianceData(KnownAllianceData data)
        {
            Alliance.GameData.KnownAllianceData = data;
        }

        public void SetAcademyData(AllianceAcademyData data)
        {
            Alliance.GameData.AcademyData = data;
        }

        public AllianceMessageData Message
        {
            get { return Alliance.GameData.MessageData;  }
            set { Alliance.GameData.MessageData = value; }
        }

        public System.Nullable<System.DateTime> LastJoinAcademyAskTime
        {
            get { return CommonData.LastJoinAcademyAskTime; }
            set { CommonData.LastJoinAcademyAskTime = value; }
        }

        public void RefreshAlliance()
        {
            // Only one alliance command runs at a time; calls made while a request is pending are
            // dropped, not queued.
            if (_cmd != null)
                return;

            if(Alliance == null)
            {
                // No alliance is loaded yet: fetch one if the user belongs to an alliance.
                if(UserAllianceData.AllianceId != null)
                    InitAlliance(UserAllianceData.AllianceId.Value);
            }
            else
            {
                if(UserAllianceData.AllianceId == null)
                {
                    // The user has left the alliance: drop it, clear the nested wrappers and queue
                    // a change notification.
                    Alliance = null;
                    Clear();
                    OnChanged.Enqueue();
                }
                else if(Alliance.Id != UserAllianceData.AllianceId.GetValueOrDefault() || UserAllianceData.AllianceId == null)
                {
                    // The user now belongs to a different alliance than the loaded one: discard it
                    // and fetch the new one.
                    Alliance = null;
                    InitAlliance(UserAllianceData.AllianceId.Value);
                }
                else
                {
                    UpdateAlliance();
                }
            }
        }

        private bool CheckUpdateTimeout()
        {
            System.Int32 currentTimeMs = _allianceRefreshTimeMs;
            return this.CheckTimeout(currentTimeMs);
        }

        private bool CheckInitTimeout()
        {
            System.Int32 currentTimeMs = _allianceInitTimeMs;
            return this.CheckTimeout(currentTimeMs);
        }

        /// <summary>
        /// Returns true while still inside the cooldown, which means the request must be skipped.
        /// Example: with a stamp of 100000 and a tick of 120000 the gap is 20000 &lt; 30000, so the
        /// result is true; at tick 131000 the gap is 31000, so the result is false. A tick below
        /// the stamp also gives false, as happens with the initial Int32.MaxValue or after
        /// TickCount wraps to negative values.
        /// </summary>
        private bool CheckTimeout(System.Int32 refreshTimeMs)
        {
            // Если время не устанавливалось, запрашиваем сразу же
            if (refreshTimeMs != System.Int32.MinValue)
            {
                System.Int32 tick = Environment.TickCount;
                if (tick >= refreshTimeMs && (tick - refreshTimeMs) < AllianceRefreshTimeOut)
                    return true;
            }

            return false;
        }

        private void UpdateAlliance()
        {
            if (this.CheckUpdateTimeout())
                return;
            
            var cmd = new AllianceRefreshCmd();
            var cmdWrapper = cmd.IfFinished(delegate(IGameCmd _)
            {
                _cmd = null;
            });
            // _cmd is set before Execute. If the command finishes during Execute, the callback's
            // reset then comes after this assignment instead of being overwritten by it.
            _cmd = cmdWrapper;
            // The cooldown counts from the moment the request is sent, not from its completion.
            _allianceRefreshTimeMs = Environment.TickCount;
            cmdWrapper.Execute();
        }

        private void InitAlliance(System.Int64 allianceId)
        {
            if (this.CheckInitTimeout())
                return;

            // Without a cached note for the alliance, nothing is sent and no stamp is set, so the
            // next RefreshAlliance tries again.
            AllianceNote note = AppModel.AllianceNotes[allianceId];
            if(note == null)
                return;


            var cmd = new GetAllianceCmd(note);
            // IfOk routes a successful response to GetAlliance; IfFinished clears _cmd so the next
            // RefreshAlliance can run.
            var cmdWrapper =
                cmd.IfOk(this.GetAlliance).IfFinished(
                    delegate(IGameCmd _)
                    {
                        _cmd = null;
                    });
            _allianceInitTimeMs = Environment.TickCount;
            _cmd = cmdWrapper;
            cmdWrapper.Execute();
        }

        /// <summary>
        /// Gathers ids seen in the alliance whose notes are not cached yet, and sends one
        /// GetNotesCmd only when something is missing.
        /// </summary>
        public void LoadNotes()
        {
            var userIds = this.GetKnownUserIds().Where(userId => !AppModel.UserNotes.Contains(userId)).ToList();
            var allianceIds = this.GetKnownAllianceIds().Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();
            System.Collections.Generic.List<long> locationIds;
            {
                // Location ids are the city id plus the occupied tower ids, with null standing for
                // none. For example, city 5, towers [7, 8] and a cached note for 7 give [5, 8].
                locationIds = new System.Collections.Generic.List<long>();
                var towerIds = Towers.OccupiedTowerIds;
                var cityId = City.Id;
                if (cityId != null)
                    locationIds.Add(cityId.Value);
                if (towerIds != null)
                    locationIds.AddRange(towerIds);
                if (locationIds.Count == 0) locationIds = null;
            }
            if(locationIds != null)
                locationIds = locationIds.Where(locationId => !AppModel.LocationNotes.Contains(locationId)).ToList();
            // Tournament flag owners and flag-location holders are appended without checking the
            // note cache or removing duplicates.
            if (!City.TournamentFlags.IsNullOrEmpty())
                allianceIds.AddRange(City.TournamentFlags.Select(f => f.OwnerAllianceId));
            if (!City.TournamentFlagsLocations.IsNullOrEmpty())
                allianceIds.AddRange(City.TournamentFlagsLocations.Select(l => l.CurrentLocationAllianceId));

            if (userIds.Count > 0 || allianceIds.Count > 0 || (locationIds != null && locationIds.Count > 0))
                new GetNotesCmd(userIds, allianceIds, locationIds).Execute();
        }

        private void GetAlliance(IGameCmd cmd)
        {
            // The cast holds because GetAlliance is attached only to a GetAllianceCmd, in
            // InitAlliance.
            GetAllianceCmd getAllianceCmd = (GetAllianceCmd) cmd;
            GetAllianceCmd.Output output = getAllianceCmd.Response.Dto;
            if (output == null)
            {
                Log.Error("GetAllianceCmd: output is null");                
                return;
            }
            // The segment comes from the note the request was built from; everything else comes
            // from the response.
            Alliance a = new Alliance
            {
                Id = output.AllianceId, 
                Name = output.Name, 
                RatingValue = output.RatingValue,
                RatingLevelPos = output.RatingLevelPos,
                SegmentId = getAllianceCmd.Note.SegmentId, 
                GameData = output.AllianceData
            };
            if (a.GameData != null)
            {
                if (output.KnownAllianceData != null)
                {
                    a.GameData.KnownAllianceData = output.KnownAllianceData;
                }
                if (a.GameData.TowerData != null)
                {
                    // Assigned whenever tower data exists, even if the response carries no tower
                    // stats.
                    a.GameData.TowerData.TowerUserTroopsStats = output.TowerUnitsStats;
                }
                if(output.UserTroopsStats != null)
                {
                    if(a.GameData.MembershipData != null &&
                       a.GameData.MembershipData.Members != null)
                    {
                        // Per-member stats are matched by UserId, and members missing from a
                        // dictionary keep what the response gave them. Last-week stats are only
                        // looked at when current stats came back.
                        foreach (AllianceMember member in a.GameData.MembershipData.Members)
                        {
                            if(member == null)
                                continue;

                            AllianceUserTroopsStats troopsStats;
                            if(output.UserTroopsStats.TryGetValue(member.UserId, out troopsStats))
                            {
                                member.UserTroopsStats = troopsStats;
                            }

                            if (output.UserTroopsStatsLastWeek != null && output.UserTroopsStatsLastWeek.TryGetValue(member.UserId, out troopsStats))
                            {
                                member.UserTroopsStatsLastWeek = troopsStats;
                            }
                        }
                    }
                }
            }

            // The merge into this.Alliance, the nested initialization and the note loading all run
            // inside one edit guard.
            using (UserEditGuard user = AppModel.EditUser())
            {
                UpdatableUtils.Update<Assets.Core.Model.Gameplay.Alliances.Data.Alliance>(user,
                                                                                          ref this.Alliance, a,
                                                                                          null);
                Initialize(a);
                LoadNotes();
            }

            AppModel.Chat.UpdateAllianceRoomIds();
        }
    }
}
