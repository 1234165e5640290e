/*
 * Square tile map stored row by row in a byte array, each byte holding a 7-bit tile type and a top
 * occupancy bit.
 */
using System;
using Assets.Core.Dependencies.Config;

namespace Assets.Mobile.Views.Base.Misc
{
    [Serializable]
    public class TilesMapDescriptor : ProjectConfigurationObject<TilesMapDescriptor>, IProjectRuntimeConfig
    {
        public int Width;

        public byte[] PassabilityMap;

        public TilesMapDescriptor()
        {
            if (PassabilityMap != null)
                Width = (int)Math.Sqrt(PassabilityMap.Length);
        }

        /// <summary>
        /// Cell (x, y) is at x * Width + y; with Width 64, cell (2, 5) is index 133.
        /// </summary>
        public byte this[int x, int y]
        {
            get { return PassabilityMap[x * Width + y]; }
            set { PassabilityMap[x * Width + y] = value; }
        }

        public int GetTileType(int x, int y)
        {
            return this[x, y] & 127;
        }

        public bool ValiadatePoint(int x, int y)
        {
            // True when the top bit is clear: 0x05 passes, while 0x85 (type 5, occupied) fails.
            return this[x, y] >> 7 == 0;
        }

        public static byte SetToLastBit(byte value, bool isOccupied)
        {
            return isOccupied ? (byte)(value | 128) : (byte)(value & 127);
        }
    }
}
