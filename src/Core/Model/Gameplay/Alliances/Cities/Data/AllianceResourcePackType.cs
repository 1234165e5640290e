/*
 * Flag set of pack kinds; Cash and TechPoints together combine to 0x03.
 */
using System;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    [Flags]
    public enum AllianceResourcePackType
    {
        None = 0x00,
        Cash = 0x01,
        TechPoints = 0x02,

        All = 0x04,
    }
}
