/*
 * Value form of a map cell that carries the arithmetic and the equality for positions; MapPos
 * converts into it through the second constructor, which is how MapPos.GetDistance measures.
 * Equality and hash compare both coordinates with the same (X * 397) ^ Y formula as MapPos, so a
 * cell hashes alike in either form. The mixed == compares a MapPos against a struct without
 * building one, and division hands back a MapPosStructFloat so fractions survive.
 */
using System;

namespace Assets.Core.Model.Gameplay.Map
{
    /// <summary>
    /// Value form of a map cell, for calculations and as a dictionary key. Built from a null
    /// MapPos it is (0, 0).
    /// </summary>
    public struct MapPosStruct : IEquatable<MapPosStruct>
    {
        public int X;
        public int Y;

        public MapPosStruct(int x, int y)
        {
            X = x;
            Y = y;
        }

        public MapPosStruct(MapPos pos)
        {
            X = pos == null ? 0 : pos.X;
            Y = pos == null ? 0 : pos.Y;
        }

        /// <summary>
        /// Straight-line distance in cells.
        /// </summary>
        public double GetDistance(MapPosStruct other)
        {
            // The squares are taken in double, so they don't overflow int; e.g. (0, 0) to (3, 4)
            // gives sqrt(9 + 16) = 5.
            double dx = other.X - X;
            double dy = other.Y - Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public bool Equals(MapPosStruct other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            // A boxed MapPosStruct compares by value; any other object, null included, is unequal.
            return obj is MapPosStruct && Equals((MapPosStruct)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets X * 397 wrap instead of throwing in a checked build; e.g. (1, 2)
                // hashes to 397 ^ 2 = 399.
                return (X * 397) ^ Y;
            }
        }

        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}", X, Y);
        }

        public static bool operator ==(MapPosStruct first, MapPosStruct second)
        {
            return first.Equals(second);
        }

        public static bool operator !=(MapPosStruct first, MapPosStruct second)
        {
            return !first.Equals(second);
        }

        /// <summary>
        /// A null MapPos equals no cell.
        /// </summary>
        public static bool operator ==(MapPos first, MapPosStruct second)
        {
            // Null cannot become a MapPosStruct, so first != null is a plain reference check and
            // does not call this operator again.
            return first != null && first.X == second.X && first.Y == second.Y;
        }

        public static bool operator !=(MapPos first, MapPosStruct second)
        {
            // Defined as the negation, so a null MapPos is unequal to every cell.
            return !(first == second);
        }

        public static MapPosStruct operator +(MapPosStruct first, MapPosStruct second)
        {
            return new MapPosStruct(first.X + second.X, first.Y + second.Y);
        }

        public static MapPosStruct operator -(MapPosStruct first, MapPosStruct second)
        {
            return new MapPosStruct(first.X - second.X, first.Y - second.Y);
        }

        public static MapPosStruct operator *(MapPosStruct first, int val)
        {
            // Scales both coordinates; e.g. (2, -3) * 4 gives (8, -12).
            return new MapPosStruct(first.X * val, first.Y * val);
        }

        /// <summary>
        /// Keeps the fraction, so the middle of (1, 0) and (2, 0) is (1.5, 0).
        /// </summary>
        public static MapPosStructFloat operator /(MapPosStruct first, float val)
        {
            return new MapPosStructFloat(first.X / val, first.Y / val);
        }
    }
}
