/*
 * Bit flags in which only Rename, bit 0, is defined; None is 0.
 */
using System;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    [Flags]
    public enum CityPermissions
    {
        None = 0,
        Rename = 1 << 0,
    }
}
