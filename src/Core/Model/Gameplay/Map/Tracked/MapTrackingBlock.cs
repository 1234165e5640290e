/*
 * Identifies a tracked map block by Id together with hashes of its map and unit content,
 * serialized under one-letter JSON keys. Equality and hashing use all three fields, so the same Id
 * with a changed hash counts as a different block.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Map.Tracked
{
    public class MapTrackingBlock : IEquatable<MapTrackingBlock>
    {
        [JsonAttribute("i")]
        public int Id;

        [JsonAttribute("m")]
        public long MapHash;

        [JsonAttribute("u")]
        public long UnitsHash;

        public MapTrackingBlock() { }

        public MapTrackingBlock(int id, long mapHash, long unitsHash)
        {
            Id = id;
            MapHash = mapHash;
            UnitsHash = unitsHash;
        }

        public bool Equals(MapTrackingBlock other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Id == other.Id && MapHash == other.MapHash && UnitsHash == other.UnitsHash;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((MapTrackingBlock)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Id.GetHashCode();
                hashCode = (hashCode * 397) ^ MapHash.GetHashCode();
                hashCode = (hashCode * 397) ^ UnitsHash.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(MapTrackingBlock left, MapTrackingBlock right)
        {
            // object.Equals returns true for two nulls and false for one null before calling the
            // virtual Equals, so the operator never throws on null.
            return object.Equals(left, right);
        }

        public static bool operator !=(MapTrackingBlock left, MapTrackingBlock right)
        {
            return !object.Equals(left, right);
        }
    }
}
