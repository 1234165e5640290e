/*
 * Owner filter bits; Any = -1 sets every bit, so it covers all three owners.
 */
using System;

namespace Assets.Core.Model.Gameplay.Map
{
    [Flags]
	public enum UnitFilterOwnerId : int
	{
		Any			= -1,

        ThisUser	= 0x01,
		Ally		= 0x02,
		Enemy		= 0x04
	}
}
