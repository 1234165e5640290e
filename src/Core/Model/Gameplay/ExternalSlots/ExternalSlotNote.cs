/*
 * Value types that describe an external slot together with its building. ExternalSlotNote pairs a
 * slot id, position and kind with an ExternalBuildingInfo snapshot. ExternalBuildingInfo holds
 * type, level and broken and deploying flags, with derived checks. ExternalSlotResult carries a
 * slot's id, building type, level, optional screw count and troops. The two note types compare by
 * field values and hash consistently with that equality.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Json;
using System;

namespace Assets.Core.Model.Gameplay.ExternalSlots
{
	public class ExternalSlotNote : IMapObject
	{
		#region Json

		[Json("s")]
		public int SlotId;

		[Json("p")]
		public MapPos MapPos;

		[Json("k")]
		public ExternalSlotKindId KindId;

		[Json("b")]
		public ExternalBuildingInfo BuildingInfo;
		
		#endregion
		
		/// <summary>
		/// Not serialized, so it must be set before GetMapId runs; GetMapId caches its result, so a
		/// later change is not seen.
		/// </summary>
		[JsonSkip]
		public long UserId;

		public ExternalSlotNote()
		{

		}

		#region IMapObject members

		[JsonSkip]
		private MapId _mapId;

		public MapId GetMapId()
		{
			return _mapId ?? (_mapId = new MapId(UserId, SlotId));
		}

		#endregion

		#region Auto-generated: Equals, GetHashCode

		public bool Equals(ExternalSlotNote other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// UserId and the cached map id take no part in equality.
			return SlotId == other.SlotId &&
				Equals(MapPos, other.MapPos) &&
				KindId.Equals(other.KindId) &&
				Equals(BuildingInfo, other.BuildingInfo);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}
			// The exact type check above stops a subclass instance from comparing equal to a base
			// instance.
			return Equals((ExternalSlotNote)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int result = SlotId;
				result = (result * 397) ^ (MapPos != null ? MapPos.GetHashCode() : 0);
				result = (result * 397) ^ KindId.GetHashCode();
				result = (result * 397) ^ (BuildingInfo != null ? BuildingInfo.GetHashCode() : 0);
				return result;
			}
		}
		
		public static bool operator ==(ExternalSlotNote left, ExternalSlotNote right)
		{
			// Static object.Equals handles null on either side before calling the override.
			return Equals(left, right);
		}

		public static bool operator !=(ExternalSlotNote left, ExternalSlotNote right)
		{
			return !Equals(left, right);
		}
		
		#endregion
	}

	public class ExternalBuildingInfo : IEquatable<ExternalBuildingInfo>
	{
		#region Json
		
		[Json("b")]
		public bool IsBroken;

		[Json("d")]
		public bool IsDeploying;

		[Json("t")]
		public ExternalBuildings.ExternalBuildingTypeId BuildingTypeId;

		[Json("s")]
		public int Level;

		#endregion

		public ExternalBuildingInfo() {}

		public ExternalBuildingInfo(ExternalBuildings.ExternalBuildingTypeId buildingTypeId, int level, bool isBroken, bool isDeploying)
		{
			BuildingTypeId = buildingTypeId;
			Level = level;
			IsBroken = isBroken;
			IsDeploying = isDeploying;
		}

		[JsonSkip]
		public bool IsActive
		{
			// True only when the building is neither broken nor deploying.
			get { return !IsBroken && !IsDeploying; }
		}

		[JsonSkip]
		public bool IsRobot
		{
			// Only the two tower types count.
			get { return BuildingTypeId == ExternalBuildings.ExternalBuildingTypeId.TowerWeak || BuildingTypeId == ExternalBuildings.ExternalBuildingTypeId.TowerStrong; }
		}
		
		[JsonSkip]
		public bool IsFortress
		{
			// Returns false for every instance.
			get {return false;}
		}

		#region Auto-generated: Equals, GetHashCode

		public bool Equals(ExternalBuildingInfo other)
		{
			// Compares all four serialized fields, matching the fields used in GetHashCode.
			return IsBroken.Equals(other.IsBroken) && IsDeploying.Equals(other.IsDeploying) && BuildingTypeId == other.BuildingTypeId && Level == other.Level;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = IsBroken.GetHashCode();
				hashCode = (hashCode * 397) ^ IsDeploying.GetHashCode();
				hashCode = (hashCode * 397) ^ BuildingTypeId.GetHashCode();
				hashCode = (hashCode * 397) ^ Level;
				return hashCode;
			}
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((ExternalBuildingInfo)obj);
		}
		
		public static bool operator ==(ExternalBuildingInfo left, ExternalBuildingInfo right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(ExternalBuildingInfo left, ExternalBuildingInfo right)
		{
			return !Equals(left, right);
		}

		#endregion
	}

	public class ExternalSlotResult
	{
		#region Json

		[Json("i")]
		public int SlotId;

		[Json("b")]
		public ExternalBuildings.ExternalBuildingTypeId BuildingTypeId;

		[Json("l")]
		public int Level;

		[Json("s")]
		public double? ScrewsForDestruction;
		
		[Json("t")]
		public Troops.Troops TroopsInSlot;
		
		#endregion

		public ExternalSlotResult()
		{
			
		}
	}
}
