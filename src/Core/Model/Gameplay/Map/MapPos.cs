using System;
using Json;

namespace Assets.Core.Model.Gameplay.Map
{
    /// <summary>
    /// A cell of the world map as the server sends it. Two positions are equal when both
    /// coordinates are; MapPosStruct is the value form for calculations.
    /// </summary>
    public class MapPos : IEquatable<MapPos>
    {
        [Json("x")]
        public int X;

        [Json("y")]
        public int Y;

        public MapPos()
        {
        }

        public MapPos(int x, int y)
        {
            X = x;
            Y = y;
        }

        public MapPos Clone()
        {
            return new MapPos(X, Y);
        }

        /// <summary>
        /// Straight-line distance in cells.
        /// </summary>
        public double GetDistance(MapPos other)
        {
            return new MapPosStruct(this).GetDistance(new MapPosStruct(other));
        }

        public bool Equals(MapPos other)
        {
            return other != null && X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MapPos);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (X * 397) ^ Y;
            }
        }

        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}", X, Y);
        }
    }
}
