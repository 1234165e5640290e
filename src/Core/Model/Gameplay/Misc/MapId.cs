/*
 * An immutable map identifier that holds either an entity id, an entity id with a slot, or a unit
 * note id. Equality, hashing and the == operator all compare all three fields. As a result, an
 * entity id without a slot never equals the same entity with a slot.
 */
using System;
using Assets.Core.Model.Gameplay.Units.Notes;

namespace Assets.Core.Model.Gameplay.Misc
{
	public sealed class MapId
	{
		private readonly long? _entityId;
		private readonly int? _slotId;
		private readonly UnitNoteId _unitNoteId;

		public MapId(long entityId)
		{
			_entityId = entityId;
		}

		public MapId(long entityId, int slotId)
		{
			_entityId = entityId;
			_slotId = slotId;
		}

		public MapId(UnitNoteId unitNoteId)
		{
			_unitNoteId = unitNoteId;
		}

		/// <summary>
		/// Throws for ids built from a unit note, because those have no entity id.
		/// </summary>
		public long EntityId
		{
			get
			{
				if (_entityId == null)
					throw new InvalidOperationException("_entityId == null");
				return _entityId.Value;
			}
		}

		/// <summary>
		/// Null for ids that name no slot.
		/// </summary>
		public int? SlotId
		{
			get { return _slotId; }
		}

		private bool Equals(MapId other)
		{
			if (other == null)
				return false;

			// Lifted nullable equality treats two missing values as equal and a missing value as
			// unequal to any number.
			return _entityId == other._entityId && _slotId == other._slotId && Equals(_unitNoteId, other._unitNoteId);
		}

		public override bool Equals(Object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			return obj is MapId && Equals((MapId) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// A missing nullable hashes to 0. Each step multiplies by 397 and XORs in the next
				// field.
				int hashCode = _entityId.GetHashCode();
				hashCode = (hashCode*397) ^ _slotId.GetHashCode();
				hashCode = (hashCode*397) ^ (_unitNoteId == null ? 0 : _unitNoteId.GetHashCode());
				return hashCode;
			}
		}

		public override string ToString()
		{
			// Prints only the entity id, so ids that differ in slot or note can print the same
			// text.
			return _entityId.ToString();
		}

		/// <summary>
		/// A null on the left equals only another null. Otherwise the call goes to the virtual
		/// Equals.
		/// </summary>
		public static bool operator ==(MapId x, MapId y)
		{
			if (ReferenceEquals(x, null))
				return ReferenceEquals(y, null);

			return x.Equals(y);
		}

		public static bool operator !=(MapId x, MapId y)
		{
			return !(x == y);
		}
	}
}
