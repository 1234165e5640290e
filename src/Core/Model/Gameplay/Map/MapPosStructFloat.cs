/*
 * Holds a map position as two floats and supports vector-style arithmetic on it: positions add and
 * subtract component-wise, and one float scales or divides both coordinates. It can be built from
 * raw floats or from the integer position types, and Equals compares within a small tolerance
 * instead of testing exact float equality.
 */
using System;

namespace Assets.Core.Model.Gameplay.Map
{
    public struct MapPosStructFloat
    {
        public float X;
        public float Y;
       
        public MapPosStructFloat(float x, float y)
        {
            X = x;
            Y = y;
        }

        public MapPosStructFloat(MapPos pos)
        {
            // A null MapPos yields the origin (0, 0) instead of throwing.
            if (pos == null)
            {
                X = 0;
                Y = 0;
            }
            else
            {
                X = pos.X;
                Y = pos.Y;
            }
        }

        public MapPosStructFloat(MapPosStruct pos)
        {
            X = pos.X;
            Y = pos.Y;
        }

        public bool Equals(MapPosStructFloat other)
        {
            // Each coordinate must differ by less than 0.000001, so 1.0 and 1.0000005 count as
            // equal while 1.0 and 1.00001 do not.
            return Math.Abs(X - other.X) < 0.000001 && Math.Abs(Y - other.Y) < 0.000001;
        }

        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}", X, Y);
        }

        public static MapPosStructFloat operator -(MapPosStructFloat first, MapPosStructFloat second)
        {
            return new MapPosStructFloat(first.X - second.X, first.Y - second.Y);
        }

        public static MapPosStructFloat operator +(MapPosStructFloat first, MapPosStructFloat second)
        {
            return new MapPosStructFloat(first.X + second.X, first.Y + second.Y);
        }

        public static MapPosStructFloat operator *(MapPosStructFloat first, float val)
        {
            return new MapPosStructFloat(first.X * val, first.Y * val);
        }

        public static MapPosStructFloat operator /(MapPosStructFloat first, float val)
        {
            return new MapPosStructFloat(first.X / val, first.Y / val);
        }
    }
}
