/*
 * Tests whether a map segment touches a rectangle using Cohen–Sutherland outcodes. Also defines
 * the identity, equality and ordering of notes that record a unit's movement between two map
 * positions. UnitNoteId is the value key built from the unit, owner and target user ids, and
 * UnitNote lazily builds and caches that key and a MapId derived from it. UnitNote equality
 * compares every stored field, while its ordering looks only at the three ids.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Json;


namespace Assets.Core.Model.Gameplay.Units.Notes
{
    public static class CohenSutherlandClipping
    {
        /// <summary>
        /// The bits combine, so a point above and to the left of the rectangle gets Left|Top = 9.
        /// </summary>
        const int Inside = 0; // 0000
        const int Left = 1;   // 0001
        const int Right = 2;  // 0010
        const int Bottom = 4; // 0100
        const int Top = 8;    // 1000

        /// <summary>
        /// Assumes X1 &lt;= X2 and Y1 &lt;= Y2. A point counts as outside only when it lies more
        /// than 0.0001 beyond an edge, so points on an edge are inside; Bottom marks a Y below Y1.
        /// Example with the rectangle 0..10 on both axes: (-5, 12) yields Left|Top, and (5, 5)
        /// yields Inside.
        /// </summary>
        private static int ComputeOutCode(MapRect r, MapPos p)
        {
            int code = Inside;
            if (r.X1 - p.X>0.0001)           // to the left of rectangle
                code |= Left;
            else if (p.X - r.X2 > 0.0001)   // to the right of rectangle
                code |= Right;
            if (r.Y1 - p.Y > 0.0001)
                code |= Bottom;
            else if (p.Y - r.Y2 > 0.0001)
                code |= Top;

            return code;
        }

        /// <summary>
        /// Returns only whether the segment crosses or lies in the rectangle; the clipped end
        /// points are not handed back. Example with the rectangle 0..10: from (-5, 5) to (15, 5)
        /// the codes are Left and Right, so the OR is nonzero and the AND is zero. p0 then moves to
        /// (0, 5) and p1 to (10, 5), both become Inside, and the result is true.
        /// </summary>
        public static bool Clip(MapRect clipRect, MapPos p0, MapPos p1)
        {
            var outCode0 = ComputeOutCode(clipRect, p0);
            var outCode1 = ComputeOutCode(clipRect, p1);

            while (true)
            {
                if ((outCode0 | outCode1) == 0) // Bitwise OR is 0. Trivially accept and get out of loop
                    return true;

                if ((outCode0 & outCode1) != 0) // Bitwise AND is not 0. (implies both end points are in the same region outside the clip rectangle). Reject and get out of loop
                    return false;

                int x, y;
                // failed both tests, so calculate the line segment to clip
                // from an outside point to an intersection with clip edge
                int outCodeOut = outCode0 == 0 ? outCode1 : outCode0;

                // Now find the intersection point;
                // use formulas y = y0 + slope * (x - x0), x = x0 + (1/slope)* (y - y0)
                if ((outCodeOut & Top) != 0)
                {           // point is above the clip rectangle
                    // The crossing coordinate is truncated to int, while the edge coordinate is
                    // set exactly, so the moved point lies on that edge and loses that outcode bit
                    // on recomputation.
                    x = (int)(p0.X + (double)((p1.X - p0.X) * (clipRect.Y2 - p0.Y)) / (p1.Y - p0.Y));
                    y = clipRect.Y2;
                }
                else if ((outCodeOut & Bottom) != 0)
                { // point is below the clip rectangle
                    x = p0.X + (int)((double)((p1.X - p0.X) * (clipRect.Y1 - p0.Y)) / (p1.Y - p0.Y));
                    y = clipRect.Y1;
                }
                else if ((outCodeOut & Right) != 0)
                {  // point is to the right of clip rectangle
                    y = p0.Y + (int)((double)((p1.Y - p0.Y) * (clipRect.X2 - p0.X)) / (p1.X - p0.X));
                    x = clipRect.X2;
                }
                else if ((outCodeOut & Left) != 0)
                {   // point is to the left of clip rectangle
                    y = p0.Y + (int)((double)((p1.Y - p0.Y) * (clipRect.X1 - p0.X)) / (p1.X - p0.X));
                    x = clipRect.X1;
                }
                else
                {
                    y = 0;
                    x = 0;
                }

                var p = new MapPos(x, y);

                // Now we move outside point to intersection point to clip
                // and get ready for next pass.
                if (outCodeOut == outCode0)
                {
                    p0 = p;
                    outCode0 = ComputeOutCode(clipRect, p0);
                }
                else
                {
                    p1 = p;
                    outCode1 = ComputeOutCode(clipRect, p1);
                }
            }
        }
    }

    /// <summary>
    /// Value key for a note: two instances are equal when the unit, owner and target ids all match,
    /// and the hash mixes the same three ids, so the key works in dictionaries.
    /// </summary>
    public class UnitNoteId : IEquatable<UnitNoteId>
    {
        public readonly long UnitId;

        public readonly long OwnerUserId;

        public readonly long TargetUserId;

        public UnitNoteId(long unitId, long ownerUserId, long targetUserId)
        {
            UnitId = unitId;
            OwnerUserId = ownerUserId;
            TargetUserId = targetUserId;
        }

        public bool Equals(UnitNoteId other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (ReferenceEquals(null, other)) return false;
            return UnitId == other.UnitId && OwnerUserId == other.OwnerUserId && TargetUserId == other.TargetUserId;
        }

        public override bool Equals(object other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (ReferenceEquals(null, other)) return false;
            return Equals(other as UnitNoteId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = UnitId.GetHashCode();
                result = (result * 397) ^ OwnerUserId.GetHashCode();
                result = (result * 397) ^ TargetUserId.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// A null left side equals only a null right side; otherwise Equals(UnitNoteId) handles a
        /// null right side.
        /// </summary>
        public static bool operator ==(UnitNoteId left, UnitNoteId right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);

            return left.Equals(right);
        }

        public static bool operator !=(UnitNoteId left, UnitNoteId right)
        {
            return !(left == right);
        }
    }

    public class UnitNote : IMapObject, IEquatable<UnitNote>, IComparable<UnitNote>, INote<UnitNoteId>
    {
        /// <summary>
        /// Cached key. JsonSkip keeps it out of serialized data, so after deserialization it is
        /// rebuilt on the first read of Id.
        /// </summary>
        [JsonSkip]
        private UnitNoteId _id;

        [JsonAttribute("i")]
        public long UnitId;

        [JsonAttribute("o")]
        public long OwnerUserId;

        [JsonAttribute("t")]
        public long TargetUserId;

        [JsonAttribute("f")]
        public MapPos From;

        [JsonAttribute("p")]
        public MapPos To;

        [JsonAttribute("d")]
        public DateTime Departure;

        [JsonAttribute("a")]
        public DateTime Arrival;

        [JsonAttribute("k")]
        public UnitKind Kind;

        /// <summary>
        /// Private but serialized under "x". It takes part in Equals but not in GetHashCode or
        /// CompareTo.
        /// </summary>
        [JsonAttribute("x")]
        private bool _deleted;

        /// <summary>
        /// Built from the id fields on first read and then kept, so later changes to UnitId,
        /// OwnerUserId or TargetUserId do not change Id or the MapId derived from it.
        /// </summary>
        [JsonSkip]
        public UnitNoteId Id
        {
            get { return _id ?? (_id = new UnitNoteId(UnitId, OwnerUserId, TargetUserId)); }
        }

        [JsonSkip]
        private MapId _mapId = null;

        public MapId GetMapId()
        {
            return _mapId ?? (_mapId = new MapId(Id));
        }

        public UnitNote(long unitId, long ownerUserId, long targetUserId, MapPos from, MapPos to, DateTime departure, DateTime arrival, UnitKind kind, bool deleted)
        {
            Kind = kind;
            UnitId = unitId;
            OwnerUserId = ownerUserId;
            TargetUserId = targetUserId;
            From = from;
            To = to;
            Departure = departure;
            Arrival = arrival;
            _deleted = deleted;
        }

        #region Sorting

        /// <summary>
        /// Orders by owner, then target, then unit id. Two notes with the same ids compare as 0
        /// even when their positions, times or deleted flags differ.
        /// </summary>
        public int CompareTo(UnitNote other)
        {
            var result = OwnerUserId.CompareTo(other.OwnerUserId);
            if (result != 0)
                return result;

            result = TargetUserId.CompareTo(other.TargetUserId);
            if (result != 0)
                return result;

            result = UnitId.CompareTo(other.UnitId);
            return result;
        }

        #endregion

        #region Equals, GetHashCode

        /// <summary>
        /// Compares every stored field including _deleted, so a note and its deleted counterpart
        /// are not equal even though they share an Id.
        /// </summary>
        public bool Equals(UnitNote other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return UnitId == other.UnitId
                && OwnerUserId == other.OwnerUserId
                && TargetUserId == other.TargetUserId
                && _deleted == other._deleted
                && From == other.From
                && To == other.To
                && Departure == other.Departure
                && Arrival == other.Arrival
                && Kind == other.Kind;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a plain UnitNote.
            if (obj.GetType() != GetType())
                return false;

            return Equals((UnitNote)obj);
        }

        #region GetHashCode

        /// <summary>
        /// Leaves out _deleted, so notes that differ only in that flag hash alike, which still
        /// agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = UnitId.GetHashCode();
                result = (result * 397) ^ OwnerUserId.GetHashCode();
                result = (result * 397) ^ TargetUserId.GetHashCode();
                result = (result * 397) ^ From.GetHashCode();
                result = (result * 397) ^ To.GetHashCode();
                result = (result * 397) ^ Departure.GetHashCode();
                result = (result * 397) ^ Arrival.GetHashCode();
                result = (result * 397) ^ Kind.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// Goes through the static object.Equals, which handles null on either side before calling
        /// the overridden Equals(object).
        /// </summary>
        public static bool operator ==(UnitNote left, UnitNote right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(UnitNote left, UnitNote right)
        {
            return !Equals(left, right);
        }

        #endregion

        #endregion
    }
}
