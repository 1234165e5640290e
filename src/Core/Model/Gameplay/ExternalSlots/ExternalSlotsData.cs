/*
 * Holds a user's external slots, the next slot id counter and the buildings data, under short JSON
 * keys. Update copies the counter, takes the other copy's buildings data object as is, and merges
 * the slot list through UpdatableUtils.UpdateAll. CalcHash folds the counter, slot list and
 * buildings data into one value.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots
{
	using Assets.Core.Model.Common.Collections;
	using Json;

	/// <summary>
	/// User's external slots.
	/// </summary>
	public class ExternalSlotsData : IUpdatable<ExternalSlotsData>
	{
		#region Json

		[Json("i")]
		public int NextSlotId;

		[Json("s")]
		public CachedList<ExternalSlot, int> Slots;

		[Json("b")]
		public ExternalBuildings.ExternalBuildingsData BuildingsData;

		#endregion
		
		public ExternalSlotsData()
		{
		}

		#region IUpdatable<ExternalSlotsData> members

		public void Update(UserEditGuard user, ExternalSlotsData other)
		{
			NextSlotId = other.NextSlotId;
			BuildingsData = other.BuildingsData;
			// Unlike BuildingsData, the slot list is merged into the existing list rather than
			// replaced.
			UpdatableUtils.UpdateAll(user, ref Slots, other.Slots);
		}

		public int CalcHash()
		{
			unchecked
			{
				int hashCode = NextSlotId;
				hashCode = (hashCode * 397) ^ (Slots != null ? Slots.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (BuildingsData != null ? BuildingsData.GetHashCode() : 0);
				return hashCode;
			}
		}

		#endregion
	}
}
