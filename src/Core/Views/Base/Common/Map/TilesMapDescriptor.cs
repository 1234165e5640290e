/*
 * Serialized map config holding one passability byte per tile, stored x-major at index x × Width +
 * y. The low seven bits are the tile type. The top bit marks the cell occupied, and ValiadatePoint
 * passes only when it is clear. Indexes are not range-checked, so out-of-map coordinates throw.
 */
using System;

using Assets.Core.Dependencies.Config;
using Assets.Core.Model.Gameplay.Map;

namespace Assets.Core.Views.Base.Common.Map
{
    [Serializable]
    public class TilesMapDescriptor : ProjectConfigurationObject<TilesMapDescriptor>, IProjectRuntimeConfig
    {
        public int Width;
        public byte[] PassabilityMap;

        public byte this[int x, int y]
        {
            get { return PassabilityMap[x * Width + y]; }
            set { PassabilityMap[x * Width + y] = value; }
        }

        public  int GetTileType(int x, int y)
        {
            return this[x, y] & 0x7F;
        }

        public bool ValiadatePoint(MapPosStruct mapPos)
        {
            return ValiadatePoint(mapPos.X, mapPos.Y);
        }

        public TilesMapDescriptor()
        {
            if (PassabilityMap != null)
            {
                Width = (int)Math.Sqrt(PassabilityMap.Length);
            }
        }

        public int MapWidth
        {
            get
            {
                return Width;
            }
        }

        public bool ValiadatePoint(int x, int y)
        {
            return this[x, y] >> 7 == 0;
        }

        public static byte SetToLastBit(byte value, bool isOccupied)
        {
            // For example, 0x05 becomes 0x85 when occupied and 0x05 otherwise; the tile type bits
            // are kept either way.
            return (byte)(isOccupied ? value | 0x80 : value & 0x7F);
        }
    }
}
