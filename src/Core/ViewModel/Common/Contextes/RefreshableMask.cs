/*
 * Refresh event mask: the low 28 bits are custom events, of which EventA to EventH name the first
 * eight, and the top four bits are fixed flags.
 */
using System;

namespace Assets.Core.ViewModel.Common.Contextes
{
    [Flags]
    public enum RefreshableMask
    {
        EventA = 1,
        EventB = 2,
        EventC = 4,
        EventD = 8,
        EventE = 16, // 0x00000010
        EventF = 32, // 0x00000020
        EventG = 64, // 0x00000040
        EventH = 128, // 0x00000080
        /// <summary>
        /// All 28 low bits are set, so value &amp; CustomEvents keeps only the custom part; for
        /// example, EventA | FirstRefresh masked this way gives 1.
        /// </summary>
        CustomEvents = 268435455, // 0x0FFFFFFF
        EventOnNormalized = 268435456, // 0x10000000
        EventDefault = 536870912, // 0x20000000
        MarkAsDirty = 1073741824, // 0x40000000
        /// <summary>
        /// This member is the sign bit, so as an int it is negative.
        /// </summary>
        FirstRefresh = -2147483648, // 0x80000000
    }
}
