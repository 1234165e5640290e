namespace Assets.Core.Model.Gameplay.Map
{
    /// <summary>
    /// Ids of map blocks. A block is named by its column and row in the grid of blocks of one size
    /// (MapManager.GetBlocks gives them as MapPos); its id packs the row into the high 16 bits and
    /// the column into the low 16 bits, both signed, so columns and rows from -32768 to 32767 map
    /// to distinct ids, e.g. (3, 2) gives 0x00020003.
    /// </summary>
    public static class MapBlockExtensions
    {
        public static int GetBlockId(this MapPos block)
        {
            return (block.Y << 16) | (block.X & 0xFFFF);
        }

        /// <summary>
        /// The map position of the block's first cell: column and row times blockSize, e.g. id of
        /// (2, 1) with size 32 gives (64, 32).
        /// </summary>
        public static MapPos FromBlockId(this int blockId, int blockSize)
        {
            var column = (short)(blockId & 0xFFFF);
            var row = blockId >> 16;
            return new MapPos(column * blockSize, row * blockSize);
        }
    }
}
