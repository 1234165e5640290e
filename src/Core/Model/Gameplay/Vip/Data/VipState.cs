/*
 * Timed VIP state: start and end times, the activating item's id, and a continuation flag.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Vip.Data
{
	public class VipState
	{
		[Json("s")]
		public DateTime StartTime;

		[Json("e")]
		public DateTime EndTime;

		[Json("a")]
		public int ActivatorId;

		[Json("c")]
		public bool Continue;
	}
}
