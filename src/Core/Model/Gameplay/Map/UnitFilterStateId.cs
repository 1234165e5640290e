/*
 * State filter bits; Moving = 0x03, and Any = -1 sets every bit.
 */
using System;

namespace Assets.Core.Model.Gameplay.Map
{
    [Flags]
	public enum UnitFilterStateId : int
	{
		Any			= -1,

		Incoming	= 0x01,
		Outgoing	= 0x02,

		InThisSector = 0x04,
		InOtherSector = 0x08,

		Moving		= Incoming | Outgoing
	}
}
