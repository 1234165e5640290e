/*
 * Bit flags where each side has an In bit and an Out bit, and the side member is the union of the
 * two: Left = 1 | 2 = 3 and Top = 4 | 8 = 12.
 */
using System;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    [Flags]
    public enum Part
    {
        LeftIn = 0x00000001,
        LeftOut = 0x00000002,
        Left = 0x00000003,
        TopIn = 0x00000004,
        TopOut = 0x00000008,
        Top = 0x0000000C,
        RightIn = 0x00000010,
        RightOut = 0x00000020,
        Right = 0x00000030,
        BottomIn = 0x00000040,
        BottomOut = 0x00000080,
        Bottom = 0x000000C0,
        /// <summary>
        /// Shape bits start above the eight side bits, so they never overlap any side.
        /// </summary>
        Square = 0x00000100,
        ShortSimple = 0x00000200,
        ShortExtended = 0x00000400,
        Long = 0x00000800,
        IsLongExtended = 0x00001000,
    }
}
