/*
 * Loads the radar's location notes and the data that goes with them as one command, reported
 * through a single notifier. Execute raises the start notifications and runs the chain on a thread
 * pool thread. The chain fetches radar locations, then fresh location notes when the radar answer
 * came from cache, then notes for unknown alliances, then the user's own locations. Each step
 * returns true when it has launched a request whose callback continues the chain, and false when
 * nothing was needed. Each path ends in one call to OnOk or OnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Gameplay.Map.Commands
{
    public class GetLocationsCmd : WrapperCmd<GetLocationsCmd.Output>
    {
        public class Output
        {
            public IEnumerable<LocationNote> Locations { get; set; }
            public IEnumerable<Location> OwnLocations { get; set; }
        }

        public GetLocationsCmd()
            : base("GetLocationsCmd") {}

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            ThreadPool.QueueUserWorkItem(Start);
        }

        private void Start(object o)
        {
            var cmd = new GetRadarLocationsCmd();
            cmd.SwitchNotifierToSyncMode().IfOk(gameCmd =>
            {
                var radarCmd = (GetRadarLocationsCmd)gameCmd;
                MapOutput output = radarCmd.Response.Dto;
                // Locations comes from the radar output and later steps keep it; OwnLocations
                // stays null unless the own-locations request runs.
                ResultDto = new Output {Locations = output.LocationNotes};

                // Returning on true matters: the started request's callback already runs the
                // remaining steps, so falling through would finish the command twice.
                if (radarCmd.ResponseFromCache && GetFreshLocationNotes(output)) return;
                if (GetAllianceNotes(output.UserNotes)) return;
                if (GetOwnLoactions(ResultDto.Locations)) return;

                OnOk();
            }).IfError(gameCmd =>
            {
                OnError(gameCmd.Response.FaultDto);
            }).Execute();
        }

        private bool GetFreshLocationNotes(MapOutput output)
        {
            var notIds = output.LocationNotes.Select(n => n.Id).ToList();
            // With no notes to refresh, false lets the caller go on to the alliance step itself.
            if (notIds.Count == 0) return false;
            var cmd = new GetLocationNotesCmd(notIds);
            cmd.SwitchNotifierToSyncMode().IfOk(gameCmd =>
            {
                if (GetAllianceNotes(output.UserNotes)) return;
                if (GetOwnLoactions(ResultDto.Locations)) return;

                OnOk();
            }).IfError(gameCmd =>
            {
                OnError(gameCmd.Response.FaultDto);
            }).Execute();
            return true;
        }

        private bool GetAllianceNotes(List<UserNote> userNotes)
        {
            if (userNotes == null) return false;
            // Collects alliance ids from user notes that AppModel.AllianceNotes does not hold yet;
            // notes without an alliance are ignored.
            var notIds = userNotes.Where(u => u.AllianceId != null && !AppModel.AllianceNotes.Contains(u.AllianceId.Value)).Select(u => u.AllianceId.Value).ToList();
            if (notIds.Count > 0)
            {
                var cmd = new AllianceGetNotesCmd(notIds, true);
                cmd.SwitchNotifierToSyncMode().IfOk(gameCmd =>
                {
                    if (GetOwnLoactions(ResultDto.Locations)) return;

                    OnOk();
                }).IfError(gameCmd =>
                {
                    OnError(gameCmd.Response.FaultDto);
                }).Execute();
                return true;
            }
            return false;
        }

        private bool GetOwnLoactions(IEnumerable<LocationNote> locationNotes)
        {
            HashSet<long> notIds = null;
            foreach (var note in locationNotes)
            {
                // Skips notes that have no occupant or whose occupant is not the current user.
                if (note.OccupantUserId != AppModel.UserId || note.OccupantUserId == null) continue;
                // A static mine past its lifetime is skipped: with TimeToLiveDays 1.5 it expires
                // 36 hours after TimeFound, compared with server time.
                if (note.IsMine && !note.IsDynamicMine)
                {
                    double timeToLiveDays = note.MineInfo.TimeToLiveDays;
                    DateTime expireDate = note.MineInfo.TimeFound.AddDays(timeToLiveDays);
                    if (AppModel.ServerTime.UtcNow > expireDate)
                    {
                        continue;
                    }
                }
                // The set is created on the first match, so null and empty both mean no request;
                // it also drops duplicate ids.
                if (notIds == null)
                    notIds = new HashSet<long>();
                notIds.Add(note.Id);
            }
            if (notIds == null || notIds.Count == 0)
            {
                return false;
            }
            var cmd = new GetOwnLocationsCmd(notIds);
            cmd.SwitchNotifierToSyncMode().IfOk(ownCmd =>
            {
                // OwnLocations is read from the user's cached locations under a read guard that is
                // disposed right after.
                using (var user = AppModel.ReadUser())
                {
                    ResultDto.OwnLocations = user.Locations.CachedLocations;
                }
                OnOk();
            }).IfError(ownCmd =>
            {
                OnError(ownCmd.FaultDto);
            }).Execute();
            return true;
        }

        /// <summary>
        /// Both outcomes end with OnFinished after the outcome notification; OnError stores the
        /// fault before raising the error.
        /// </summary>
        void OnOk()
        {
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        void OnError(FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }
    }
}
