/*
 * Keeps a cache of map tracking blocks, each 20 by 20 cells, and the set of block ids the client
 * currently tracks, and ties both into the auto-refresh cycle. BuildAndTrack turns a map rectangle
 * into blocks and replaces the tracked set, and AutorefreshStarting then adds those blocks to each
 * outgoing refresh request. When a response arrives, AutorefreshSucceed stores notes, units and
 * updated blocks through Process. It then requests notes for alliances and players that are not
 * yet known, and raises MapUpdated once those are in. The methods that lock _syncObject read and
 * write the block collections under it.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Map.Tracked
{
    public class TrackedMapManager
    {
        /// <summary>
        /// Side of a tracked block in map cells.
        /// </summary>
        private const int TrackedBlockSize = 20;

        private readonly object _syncObject = new object();

        /// <summary>
        /// Cache of blocks by id. GetBlocks creates placeholder entries and Process overwrites
        /// them. Only Clear empties it, so ClearTracked keeps the entries.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Int32, MapTrackingBlock>  _blocks        = new System.Collections.Generic.Dictionary<System.Int32, MapTrackingBlock>();
        /// <summary>
        /// Ids of the blocks sent with each auto-refresh. When it is empty, AutorefreshStarting
        /// adds no map data.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<System.Int32>                       _trackedBlocks = new System.Collections.Generic.HashSet<System.Int32>();

        public readonly Model.Common.Events.EventNoExcept MapUpdated = new Model.Common.Events.EventNoExcept("TrackedMapManager.MapUpdated");

        public void AutorefreshStarting(AutoRefresh.AutoRefreshRequestDto request)
        {
            lock (_syncObject)
            {
                // With nothing tracked, request.MapRefresh is left as it was.
                if (_trackedBlocks.Count == 0)
                    return;

                var blocks = GetBlocks(_trackedBlocks);

                request.MapRefresh = new MapRefreshInput
                {
                    TrackedBlocks = blocks,
                };
            }
        }

        public void AutorefreshSucceed(AutoRefresh.AutoRefreshResponseDto response)
        {
            var data = response.MapRefresh;
            if (data == null)
                return;

            Process(data);

            // MapUpdated is raised when the notes command finishes, or at once when no note is
            // missing.
            var cmd = GetUnknownNotesCmd(data.UserNotes, data.LocationNotes, data.UnitNotes);

            if (cmd != null)
                cmd.IfFinished(_ => MapUpdated.Enqueue()).Execute();
            else
                MapUpdated.Enqueue();
        }

        /// <summary>
        /// Collects ids the note caches do not yet know: alliance ids from user notes and location
        /// occupants, and player ids from unit owners and targets. It returns a command to fetch
        /// them, or null when none are missing. Unit owner or target ids of zero or below are
        /// skipped.
        /// </summary>
        public Gameplay.Common.GetNotesCmd GetUnknownNotesCmd(System.Collections.Generic.List<Users.Notes.UserNote>         userNotes, 
                                                              System.Collections.Generic.List<Locations.Notes.LocationNote> locationNotes, 
                                                              System.Collections.Generic.List<Units.Notes.UnitNote>         unitNotes)
        {
            // Both sets start null and are handed to GetUnknown by ref. The final check treats
            // null and empty alike.
            System.Collections.Generic.HashSet<System.Int64> allianceIds = null;
            System.Collections.Generic.HashSet<System.Int64> playerIds   = null;

            if (!userNotes.IsNullOrEmpty())
            {
                AppModel.AllianceNotes.GetUnknown(ref allianceIds, userNotes.Where(n => n.AllianceId       != null).Select(n => n.AllianceId.Value));
            }

            if (!locationNotes.IsNullOrEmpty())
            {
                AppModel.AllianceNotes.GetUnknown(ref allianceIds, locationNotes.Where(n => n.OccupantAllianceId != null).Select(n => n.OccupantAllianceId.Value));
            }

            if (!unitNotes.IsNullOrEmpty())
            {
                AppModel.UserNotes.GetUnknown(ref playerIds, unitNotes.Select(n => n.OwnerUserId).Where(id => id > 0));
                AppModel.UserNotes.GetUnknown(ref playerIds, unitNotes.Select(n => n.TargetUserId).Where(id => id > 0));
            }

            if (allianceIds.IsNullOrEmpty() && playerIds.IsNullOrEmpty())
                return null;

            // Locations are passed as null, so only player and alliance notes are requested.
            return new Gameplay.Common.GetNotesCmd(ToList(playerIds), ToList(allianceIds), null, false, true, true);
        }

        /// <summary>
        /// Keeps null as null instead of turning it into an empty list.
        /// </summary>
        private static System.Collections.Generic.List<System.Int64> ToList(System.Collections.Generic.HashSet<System.Int64> set)
        {
            if (set == null)
                return null;

            var list = new System.Collections.Generic.List<System.Int64>(set.Count);
            list.AddRange(set);
            return list;
        }

        /// <summary>
        /// Computes the blocks covering rect and makes them the tracked set. It returns null,
        /// leaving the tracked set untouched, when every block is already tracked; for example,
        /// tracked {1,2,3} and a rect covering {2,3} gives null. Otherwise the old set is replaced
        /// rather than extended, and the blocks are returned for an immediate request.
        /// </summary>
        public MapRefreshInput BuildAndTrack(MapRect rect)
        {
            lock (_syncObject)
            {
                var blocks = GetBlocks(rect);
                // Throws before the tracked set changes, so a too-large rect leaves tracking as it
                // was. Placeholder blocks that GetBlocks already added to _blocks stay.
                if (blocks.Count > AppModel.Settings.Features.TrackedMap.TrackedBlocksLimit)
                    throw new ArgumentException("rect too big");

                var sameAsTracked = blocks.All(block => _trackedBlocks.Contains(block.Id));
                if (sameAsTracked)
                    return null;

                _trackedBlocks.Clear();

                foreach (var block in blocks)
                {
                    _trackedBlocks.Add(block.Id);
                }

                return new MapRefreshInput
                {
                    TrackedBlocks = blocks,
                };
            }
        }

        /// <summary>
        /// Stores the notes and units from a refresh response, then replaces cached blocks by id.
        /// Blocks absent from the output keep their previous entries.
        /// </summary>
        public void Process(MapRefreshOutput output)
        {
            AppModel.UserNotes.Update(output.UserNotes);
            AppModel.LocationNotes.Update(output.LocationNotes);

            UpdateUnits(output.UnitNotes);

            lock (_syncObject)
            {
                foreach (var block in output.Blocks)
                {
                    _blocks[block.Id] = block;
                }
            }
        }

        /// <summary>
        /// Reconciles unit notes within the tracked blocks. Notes currently held for those blocks
        /// but missing from the new list are removed, then the new list is applied. Example: held
        /// ids {5,7} and response {7,9} removes 5 and updates 7 and 9. An empty or null list
        /// removes every held note for the tracked blocks.
        /// </summary>
        private void UpdateUnits(System.Collections.Generic.List<Units.Notes.UnitNote> unitNotes)
        {
            var currentNotes = AppModel.UnitNotes.GetByBlockIds(_trackedBlocks, TrackedBlockSize);

            if (!unitNotes.IsNullOrEmpty())
            {
                foreach (var note in unitNotes)
                {
                    currentNotes.Remove(note.Id);
                }
            }

            foreach (var note in currentNotes.Values)
            {
                AppModel.UnitNotes.Remove(note.Id);
            }

            AppModel.UnitNotes.Update(unitNotes);
        }

        /// <summary>
        /// Stops tracking but keeps cached blocks, so a later BuildAndTrack reuses their stored
        /// data.
        /// </summary>
        public void ClearTracked()
        {
            lock (_syncObject)
            {
                _trackedBlocks.Clear();
            }
        }

        public void Clear()
        {
            lock (_syncObject)
            {
                _blocks.Clear();
                _trackedBlocks.Clear();
            }
        }

        /// <summary>
        /// Asks the map for the block positions covering rect at the tracked block size, then
        /// resolves each to its cached block.
        /// </summary>
        private System.Collections.Generic.List<MapTrackingBlock> GetBlocks(MapRect rect)
        {
            var poses = AppModel.Map.GetBlocks(rect, TrackedBlockSize);
            return GetBlocks(poses.Select(p => p.GetBlockId()));
        }

        /// <summary>
        /// Returns blocks in the order of ids. For each id not seen yet it adds a
        /// MapTrackingBlock(id, 0, 0) placeholder to _blocks. Both callers hold _syncObject because
        /// this modifies the cache.
        /// </summary>
        private System.Collections.Generic.List<MapTrackingBlock> GetBlocks(System.Collections.Generic.IEnumerable<System.Int32> ids)
        {
            var list = new System.Collections.Generic.List<MapTrackingBlock>();

            foreach (var id in ids)
            {
                MapTrackingBlock block;

                if (!_blocks.TryGetValue(id, out block))
                {
                    _blocks.Add(id, block = new MapTrackingBlock(id, 0, 0));
                }

                list.Add(block);
            }

            return list;
        }
    }
}
