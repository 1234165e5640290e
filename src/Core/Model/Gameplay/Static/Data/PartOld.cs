/*
 * One bit per side (1, 2, 4, 8) and shape bits from 16 up. Top is 2 here but 12 in Part, so
 * casting between the two changes the meaning.
 */
using System;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    [Flags]
    public enum PartOld
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        Square = 16, // 0x00000010
        ShortSimple = 32, // 0x00000020
        ShortExtended = 64, // 0x00000040
        Long = 128, // 0x00000080
        IsLongExtended = 256, // 0x00000100
    }
}
