/*
 * Type filter bits Troops 0x01 and Trading 0x02; Any = -1 sets every bit.
 */
using System;

namespace Assets.Core.Model.Gameplay.Map
{
    [Flags]
	public enum UnitFilterTypeId: int
	{
		Any			= -1,
        None        = -1,

        Troops		= 0x01,
		Trading		= 0x02
	}
}
