/*
 * A four-corner shape used by the map tests, with operators that scale every corner by an integer.
 * The operators receive the struct by value, so they change a copy and leave the caller's value as
 * it was.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Map
{
    public struct Tetragon
    {
        public Vector2 p1;
        public Vector2 p2;
        public Vector2 p3;
        public Vector2 p4;

        public static Tetragon operator / (Tetragon tetr, int divider)
        {
            tetr.p1 /= divider;
            tetr.p2 /= divider;
            tetr.p3 /= divider;
            tetr.p4 /= divider;
            return tetr;
        }

        public static Tetragon operator * (Tetragon tetr, int multiplier)
        {
            tetr.p1 *= multiplier;
            tetr.p2 *= multiplier;
            tetr.p3 *= multiplier;
            tetr.p4 *= multiplier;
            return tetr;
        }
    }
}
