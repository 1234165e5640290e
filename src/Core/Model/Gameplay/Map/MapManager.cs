using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Map.Commands;

namespace Assets.Core.Model.Gameplay.Map
{
    /// <summary>
    /// What the client knows of the world map, per cache: its size, the part not yet open, and
    /// which blocks of BlockSize x BlockSize cells have been loaded. A block is named by the
    /// position of its cell divided by the block size.
    /// </summary>
    public class MapManager
    {
        public const int BlockSize = 20;

        private readonly object _syncObject = new object();
        private readonly Dictionary<MapCacheTypeId, HashSet<long>> _knownBlocks = new Dictionary<MapCacheTypeId, HashSet<long>>();
        private readonly Dictionary<MapCacheTypeId, MapRect> _sizes = new Dictionary<MapCacheTypeId, MapRect>();
        private readonly Dictionary<MapCacheTypeId, MapRect> _missingRects = new Dictionary<MapCacheTypeId, MapRect>();

        public GetMapCmd CreateMapCmd(MapRect rect)
        {
            return new GetMapCmd(rect);
        }

        #region Size

        /// <summary>
        /// Null until the server has told the size.
        /// </summary>
        public MapRect GetMapSize(MapCacheTypeId cacheId)
        {
            lock (_syncObject)
            {
                MapRect size;
                return _sizes.TryGetValue(cacheId, out size) ? size : null;
            }
        }

        /// <summary>
        /// Null when nothing is missing.
        /// </summary>
        public MapRect GetMapMissingRect(MapCacheTypeId cacheId)
        {
            lock (_syncObject)
            {
                MapRect rect;
                return _missingRects.TryGetValue(cacheId, out rect) ? rect : null;
            }
        }

        public void SetMapInfo(MapRect size, MapRect missingRect, MapCacheTypeId cacheId)
        {
            lock (_syncObject)
            {
                _sizes[cacheId] = size;
                _missingRects[cacheId] = missingRect;
            }
        }

        public bool IsMapSizeUpdateRequired(MapCacheTypeId cacheId)
        {
            return GetMapSize(cacheId) == null;
        }

        #endregion

        #region Blocks

        /// <summary>
        /// The blocks of the given size that the rect touches, row by row.
        /// </summary>
        public List<MapPos> GetBlocks(MapRect rect, int blockSize)
        {
            var blocks = new List<MapPos>();
            for (var y = FloorDiv(rect.Y1, blockSize); y <= FloorDiv(rect.Y2, blockSize); y++)
            {
                for (var x = FloorDiv(rect.X1, blockSize); x <= FloorDiv(rect.X2, blockSize); x++)
                {
                    blocks.Add(new MapPos(x, y));
                }
            }
            return blocks;
        }

        public List<MapPos> GetUnknownBlocks(MapRect rect, MapCacheTypeId cacheId)
        {
            var blocks = GetBlocks(rect, BlockSize);
            lock (_syncObject)
            {
                var known = GetKnownBlocks(cacheId);
                blocks.RemoveAll(b => known.Contains(Key(b.X, b.Y)));
            }
            return blocks;
        }

        public void AddKnownBlocks(List<MapPos> blocks, MapCacheTypeId cacheId)
        {
            lock (_syncObject)
            {
                var known = GetKnownBlocks(cacheId);
                foreach (var block in blocks)
                {
                    known.Add(Key(block.X, block.Y));
                }
            }
        }

        /// <summary>
        /// Forgets the block that holds the position, so the next request loads it again.
        /// </summary>
        public void RemoveAppropriateMapBlock(MapPos pos, MapCacheTypeId cacheId)
        {
            lock (_syncObject)
            {
                GetKnownBlocks(cacheId).Remove(Key(FloorDiv(pos.X, BlockSize), FloorDiv(pos.Y, BlockSize)));
            }
        }

        #endregion

        #region Places

        /// <summary>
        /// Bounds are inclusive on all four edges.
        /// </summary>
        public bool IsInRect(MapPos pos, MapRect rect)
        {
            return pos != null && pos.X >= rect.X1 && pos.X <= rect.X2 && pos.Y >= rect.Y1 && pos.Y <= rect.Y2;
        }

        /// <summary>
        /// A cell can take an external building when no user and no location stands on it.
        /// </summary>
        public bool ValidateExternalBuilding(int x, int y)
        {
            return AppModel.UserNotes.Get(n => n.MapPos != null && n.MapPos.X == x && n.MapPos.Y == y).Count == 0
                && AppModel.LocationNotes.Get(n => n.MapPos != null && n.MapPos.X == x && n.MapPos.Y == y).Count == 0;
        }

        public bool ValidateExternalBuilding(MapPosStruct pos)
        {
            return ValidateExternalBuilding(pos.X, pos.Y);
        }

        /// <summary>
        /// The cells of the rect where an alliance city could be founded: no user on the cell and
        /// no location or city too near it.
        /// </summary>
        public List<MapPos> GetAllianceCityMap(MapRect rect)
        {
            var places = new List<MapPos>();
            for (var x = rect.X1; x <= rect.X2; x++)
            {
                for (var y = rect.Y1; y <= rect.Y2; y++)
                {
                    var cellX = x;
                    var cellY = y;
                    if (AppModel.LocationNotes.ValidateCityPos(cellX, cellY)
                        && AppModel.UserNotes.Get(n => n.MapPos != null && n.MapPos.X == cellX && n.MapPos.Y == cellY).Count == 0)
                    {
                        places.Add(new MapPos(cellX, cellY));
                    }
                }
            }
            return places;
        }

        #endregion

        private HashSet<long> GetKnownBlocks(MapCacheTypeId cacheId)
        {
            HashSet<long> known;
            if (!_knownBlocks.TryGetValue(cacheId, out known))
            {
                _knownBlocks.Add(cacheId, known = new HashSet<long>());
            }
            return known;
        }

        private static long Key(int x, int y)
        {
            return ((long) x << 32) | (uint) y;
        }

        /// <summary>
        /// Rounds down, so -1 lies in block -1 and not in block 0.
        /// </summary>
        private static int FloorDiv(int value, int divisor)
        {
            var quotient = value / divisor;
            return value % divisor < 0 ? quotient - 1 : quotient;
        }
    }
}
