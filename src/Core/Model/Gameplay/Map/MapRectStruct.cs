/*
 * Describes an axis-aligned integer rectangle on the map by its two X and two Y bounds, built from
 * a centre and size, a MapRect or a Unity Rect. It answers containment and intersection questions,
 * derives width, height, area and centre, and has value equality with a matching hash. The
 * operators apply one int to all four bounds and return a changed copy, since the struct argument
 * arrives by value.
 */
using System;
using UnityEngine;

namespace Assets.Core.Model.Gameplay.Map
{
    public struct MapRectStruct : IEquatable<MapRectStruct>
    {
        public int X1;
        public int X2;
        public int Y1;
        public int Y2;

        public MapRectStruct(int x1, int x2, int y1, int y2)
        {
            X1 = x1;
            X2 = x2;
            Y1 = y1;
            Y2 = y2;
        }

        public MapRectStruct(MapRect other)
        {
            X1 = other.X1;
            X2 = other.X2;
            Y1 = other.Y1;
            Y2 = other.Y2;
        }

        public MapRectStruct(MapPosStruct center, int size)
            : this(center, size, size)
        {
        }

        public MapRectStruct(MapPosStruct center, int width, int height)
        {
            // Each half-extent is the size halved and floored, so width 5 around X 10 gives X1 8
            // and X2 12, and width 4 gives the same bounds; Width then reports 4 in both cases.
            X1 = (int)(center.X - Math.Floor(width / 2.0));
            X2 = (int)(center.X + Math.Floor(width / 2.0));
            Y1 = (int)(center.Y - Math.Floor(height / 2.0));
            Y2 = (int)(center.Y + Math.Floor(height / 2.0));
        }

        public MapRectStruct(Rect rect)
        {
            // The casts truncate toward zero, so xMin 2.7 becomes 2 and xMin -0.5 becomes 0.
            X1 = (int)rect.xMin;
            X2 = (int)rect.xMax;
            Y1 = (int)rect.yMin;
            Y2 = (int)rect.yMax;
        }

        public override string ToString()
        {
            return string.Format("[{{X1: {0}, Y1: {1}}}, {{X2: {2}, Y2: {3}}}]", X1, Y1, X2, Y2);
        }

        public int Width
        {
            get { return X2 - X1; }
        }

        public int Height
        {
            get { return Y2 - Y1; }
        }

        public MapPosStruct Center
        {
            // Integer division truncates toward zero: bounds -3 and 0 give a centre of -1.
            get { return new MapPosStruct((X1 + X2) / 2, (Y1 + Y2) / 2); }
        }

        public bool Contains(Vector2 point)
        {
            // Strict comparisons exclude points lying exactly on an edge, unlike the inclusive
            // MapPos overloads below.
            bool result = X1 < point.x &&
                          point.x < X2 &&
                          Y1 < point.y &&
                          point.y < Y2;

            return result;
        }

        public bool Contains(MapPosStruct pos)
        {
            bool result = X1 <= pos.X && pos.X <= X2 && 
                          Y1 <= pos.Y && pos.Y <= Y2;
            return result;
        }

        public bool Contains(MapPos pos)
        {
            bool result = X1 <= pos.X && pos.X <= X2 &&
                          Y1 <= pos.Y && pos.Y <= Y2;
            return result;
        }

        public bool Contains(MapRectStruct rect)
        {
            // When rect has X1 ≤ X2 and Y1 ≤ Y2, testing its two opposite corners is enough,
            // because both rectangles are axis-aligned and the inclusive check counts shared edges
            // as inside.
            bool result = Contains(new MapPosStruct(rect.X1, rect.Y1)) &&
                          Contains(new MapPosStruct(rect.X2, rect.Y2));
            return result;
        }

        public bool Intersects(MapRectStruct rect)
        {
            // Inclusive bounds make rectangles that merely touch, such as X2 5 against another's
            // X1 5, count as intersecting.
            bool result = X1 <= rect.X2 && rect.X1 <= X2 &&
                          Y1 <= rect.Y2 && rect.Y1 <= Y2;

            return result;
        }

        public int Square()
        {
            return (X2 - X1) * (Y2 - Y1); 
        }

        public bool Equals(MapRectStruct other)
        {
            return X1 == other.X1 && X2 == other.X2 && Y1 == other.Y1 && Y2 == other.Y2;
        }

        /// <summary>
        /// Grows every side outward by width, so X1 2 and X2 6 with width 1 become 1 and 7; the
        /// caller's rectangle is unchanged because target is a copy.
        /// </summary>
        public static MapRectStruct AddArea(MapRectStruct target, int width)
        {
            target.X1 -= width;
            target.X2 += width;
            target.Y1 -= width;
            target.Y2 += width;
            return target;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = X1;
                hashCode = (hashCode * 397) ^ X2;
                hashCode = (hashCode * 397) ^ Y1;
                hashCode = (hashCode * 397) ^ Y2;
                return hashCode;
            }
        }

        public static MapRectStruct operator *(MapRectStruct rect, int multiplier)
        {
            rect.X1 *= multiplier;
            rect.X2 *= multiplier;
            rect.Y1 *= multiplier;
            rect.Y2 *= multiplier;
            return rect;
        }

        public static MapRectStruct operator -(MapRectStruct rect, int multiplier)
        {
            // The value shifts all four bounds, moving the rectangle diagonally by that amount
            // without changing its size.
            rect.X1 -= multiplier;
            rect.X2 -= multiplier;
            rect.Y1 -= multiplier;
            rect.Y2 -= multiplier;
            return rect;
        }

        public static MapRectStruct operator +(MapRectStruct rect, int multiplier)
        {
            rect.X1 += multiplier;
            rect.X2 += multiplier;
            rect.Y1 += multiplier;
            rect.Y2 += multiplier;
            return rect;
        }

        public static MapRectStruct operator /(MapRectStruct rect, int divider)
        {
            // Integer division truncates toward zero, so X1 -5 divided by 2 gives -2, not -3.
            rect.X1 /= divider;
            rect.X2 /= divider;
            rect.Y1 /= divider;
            rect.Y2 /= divider;
            return rect;
        }
    }
}
