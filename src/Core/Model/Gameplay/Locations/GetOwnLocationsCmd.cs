/*
 * Loads the user's own locations by splitting the ids into per-segment
 * GetOwnLocationsFromSegmentCmd requests that run together. Their results are merged into one list
 * under a lock, and the first error is kept in FaultDto. The segment callback that finishes last
 * writes the locations into the user model. If transfer history then names towers without a
 * location note, it fetches those notes first; FinishCommand reports Ok or Error based on
 * FaultDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Gameplay.Locations
{
    public class GetOwnLocationsCmd : WrapperCmd
    {
        private readonly ICollection<long> _ids;

        private int _executing;
        private int _activeSegmentCommands;

        public GetOwnLocationsCmd(ICollection<long> ids) :
            base("GetOwnLocationsCmd")
        {
            if (ids == null) throw new ArgumentNullException("ids");
            _ids = ids;
        }

        public override void Execute()
        {
            // Only the first call proceeds. The flag is never cleared, so an instance runs once
            // and a second Execute throws.
            if (Interlocked.CompareExchange(ref _executing, 1, 0) != 0)
                throw new InvalidOperationException(string.Empty);

            Notifier.OnStarting();
            // An empty id collection finishes at once with Ok.
            if (_ids == null || _ids.Count == 0)
            {
                Notifier.OnOk();
                Notifier.OnFinished();
                return;
            }

            var idsBySegments = AppModel.LocationNotes.GetLocationIdsBySegment(_ids);
            if (idsBySegments == null || idsBySegments.Count == 0)
            {
                _activeSegmentCommands = 0;
                return;
            }

            Notifier.OnRequestStart();
            var locations = new List<Location>();
            var cmds = new List<IHttpCmd>();
            foreach (var pair in idsBySegments)
            {
                var cmd = new GetOwnLocationsFromSegmentCmd(pair.Value, pair.Key)
                    .SwitchNotifierToSyncMode()
                    .IfOk(tcmd =>
                    {
                        var response = ((GetOwnLocationsFromSegmentCmd)tcmd).Response.Dto;
                        // The segment callbacks share this list and FaultDto, so both are guarded
                        // by the list's lock.
                        lock (locations)
                        {
                            locations.AddRange(response.Locations);
                        }
                    })
                    .IfError(cmdError =>
                    {
                        lock (locations)
                        {
                            // Keeps only the first error reported.
                            if (FaultDto == null)
                            {
                                FaultDto = cmdError.Response.FaultDto;
                            }
                        }
                    })
                    .IfFinished(cmdFinish =>
                    {
                        // Only the callback that brings the count to zero continues. With 3
                        // segments the decrements give 2, 1, 0, and the third callback finishes
                        // the work.
                        if (Interlocked.Decrement(ref _activeSegmentCommands) != 0)
                            return;
                        using (var user = AppModel.EditUser())
                        {
                            user.Locations.UpdateLocations(locations);
                            user.Buying.UpdateCityBuyables();
                            user.Alliance.City.OnChanged.Enqueue();
                        }
                        // When a notes request starts, its own IfFinished calls FinishCommand, so
                        // returning here avoids finishing twice.
                        if (TryGetNotes(locations))
                            return;

                        FinishCommand();
                    });
                cmds.Add(cmd);
            }

            // Set before any Execute, so a segment that completes early cannot drive the count to
            // zero while others have not started.
            _activeSegmentCommands = cmds.Count;
            foreach (var cmd in cmds)
                cmd.Execute();
        }

        private bool TryGetNotes(List<Location> locations)
        {
            var ids = GetUnknownLocationIds(locations);
            if (ids == null || ids.Count == 0)
                return false;
            new GetLocationNotesCmd(ids)
                .IfError(cmdError =>
                {
                    if (FaultDto == null)
                    {
                        FaultDto = cmdError.Response.FaultDto;
                    }
                })
                .IfFinished(cmdFinish =>
                {
                    FinishCommand();
                }).Execute();
            return true;
        }

        /// <summary>
        /// Collects source and target tower ids from each location's AntigenTransferHistory that
        /// LocationNotes does not hold. The HashSet drops duplicates, and null stands for none.
        /// </summary>
        private static List<long> GetUnknownLocationIds(List<Location> locations)
        {
            var result = new HashSet<long>();
            foreach (var location in locations)
            {
                if (location.GameData.TowerData == null) continue;
                var history = location.GameData.TowerData.AntigenTransferHistory;
                if (history == null) continue;
                foreach (var t in history)
                {
                    AddLocationNote(result, t.SourceTowerId);
                    AddLocationNote(result, t.TargetTowerId);
                }
            }
            return result.Count == 0 ? null : result.ToList();
        }

        private static void AddLocationNote(HashSet<long> ids, long id)
        {
            if (!AppModel.LocationNotes.Contains(id))
            {
                ids.Add(id);
            }
        }

        private void FinishCommand()
        {
            // OnFinished follows either outcome.
            if (FaultDto == null)
            {
                Notifier.OnOk();
            }
            else
            {
                Notifier.OnError();
            }
            Notifier.OnFinished();
        }
    }
}
