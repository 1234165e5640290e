/*
 * A serializable record of one external slot, with short JSON keys. Update merges it from another
 * copy, and CalcHash gives it a fingerprint.
 */
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Json;

namespace Assets.Core.Model.Gameplay.ExternalSlots
{
	/// <summary>
	/// External slot structure.
	/// </summary>
	public class ExternalSlot : IMapObject, IUpdatable<ExternalSlot>, ICacheEntity<int>
	{
		#region Json

		[Json("i")]
		public int Id;

		[Json("p")]
		public MapPos Pos;

		/// <summary>
		/// Kind of the slot.
		/// </summary>
		[Json("t")]
		public ExternalSlotKindId KindId;

		[Json("a")]
		public bool IsAllocating; // async

		#endregion
		
		public ExternalSlot()
		{

		}

		#region IMapObject members

		private MapId _mapId;

		public MapId GetMapId()
		{
			// Built from the current AppModel.UserId and Id on first call and cached, so a later
			// change to Id is not reflected.
			return _mapId ?? (_mapId = new MapId(AppModel.UserId, Id));
		}

		#endregion
		
		/// <summary>
		/// Key for cache.
		/// </summary>
		public int Key { get { return Id; } }

		#region IUpdatable<ExternalSlot> members

		public void Update(UserEditGuard user, ExternalSlot other)
		{
			// Id is not copied; Key exposes Id as the cache key.
			Pos = other.Pos;
			KindId = other.KindId;
			IsAllocating = other.IsAllocating;
		}
		
		public int CalcHash()
		{
			unchecked
			{
				int hashCode = Id;
				hashCode = (hashCode * 397) ^ (Pos != null ? Pos.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)KindId;
				hashCode = (hashCode * 397) ^ IsAllocating.GetHashCode();
				// The cached map id adds to the hash only after GetMapId has been called once.
				hashCode = (hashCode * 397) ^ (_mapId != null ? _mapId.GetHashCode() : 0);
				return hashCode;
			}
		}

		#endregion
	}
}
