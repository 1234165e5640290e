/*
 * Serialized VIP progress of a user under short JSON keys: points, level, the active timed state
 * and streak counters.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Vip.Data
{
	public class UserVipData
	{
		[Json("p")]
		public int VipPoints;

		[Json("l")]
		public int VipLevel;

		[Json("a")]
		public VipState ActiveState;

		[Json("y")]
		public int VipPointsToAdd;

		[Json("t")]
		public int VipPointsToAddNext;

		[Json("d")]
		public int DaysInSerie;
	}
}
