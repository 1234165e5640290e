/*
 * Pairs a technology type id with a level and compares instances by both fields. This lets equal
 * pairs match in comparisons and work as set or dictionary keys.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class EffectiveTechnologyLevel
    {
        [JsonAttribute("i")] public int TypeId;
        [JsonAttribute("l")] public int Level;

        protected bool Equals(EffectiveTechnologyLevel other)
        {
            return TypeId == other.TypeId && Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check means a derived instance never equals a base instance, even
            // when the fields match.
            if (obj.GetType() != GetType()) return false;
            return Equals((EffectiveTechnologyLevel) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication wrap instead of throwing on overflow. Equal
                // pairs always produce equal hashes.
                return (TypeId*397) ^ Level;
            }
        }

        /// <summary>
        /// object.Equals treats two nulls as equal and a single null as unequal, and otherwise
        /// calls the override above.
        /// </summary>
        public static bool operator ==(EffectiveTechnologyLevel left, EffectiveTechnologyLevel right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(EffectiveTechnologyLevel left, EffectiveTechnologyLevel right)
        {
            return !object.Equals(left, right);
        }
    }
}
