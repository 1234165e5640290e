/*
 * Android input types: a [Flags] button set, input kinds, style kinds, and a listener that
 * receives a button with a string and keyboard size changes.
 */
using System;

namespace Assets.Core.Views.Base.Common.VirtualInput
{
    [Flags]
    public enum AndroidInputButton
    {
        /// <summary>
        /// Values are single bits that can be combined, so Ok | Cancel = 3.
        /// </summary>
        Ok = 0x1,
        Cancel = 0x2,
        Copy = 0x4,
    }

    /// <summary>
    /// Plain values from 1 to 4 with no [Flags] attribute, so 0 matches no member.
    /// </summary>
    public enum AndroidInputType
    {
        SingleLine = 0x01,
        MultiLine = 0x02,
        Password = 0x03,
        Number = 0x04,
    }

    public enum StyleType
    {
        Stormfall = 0x01,
        Nords = 0x02,
        Military = 0x03
    }

    /// <summary>
    /// OnRecieve gets an AndroidInputButton and a string; OnKeyboardSizeChange gets an integer
    /// size.
    /// </summary>
    public interface IAndroidInputListener
    {
        void OnRecieve(AndroidInputButton button, string str);
        void OnKeyboardSizeChange(int size);
    }
}
