/*
 * Dialog outcomes marked [Flags], with each value a single bit, so they can be OR-combined: Ok |
 * Cancel = 6.
 */
using System;

namespace Assets.Core.ViewModel.Common.Misc
{
    [Flags]
    public enum DialogResult
    {
        /// <summary>
        /// None is 0x1 rather than zero, so default(DialogResult), which is 0, matches no named
        /// member.
        /// </summary>
        None = 0x1,
        Ok = 0x2,
        Cancel = 0x4,
        Yes = 0x8,
        No = 0x10,
    }
}
