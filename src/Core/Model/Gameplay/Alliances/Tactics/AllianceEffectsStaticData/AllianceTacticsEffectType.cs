/*
 * Static definition of one alliance tactics effect type. Equality and hashing use only
 * ApplyingType, BonusType and Value. Two entries with different Id or Name therefore compare equal
 * when those three match.
 */
using Json;
using Assets.Core.Model.Common.Localization;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData
{
  public class AllianceTacticsEffectType
  {
    [Json("i")] public long Id;
    [Json("a")] public AllianceEffectApplyingType ApplyingType;
    [Json("t")] public AllianceEffectBonusType BonusType;
    [Json("v")] public int Value;
    [Json("n")] public LocalizedText Name;

    private bool Equals(AllianceTacticsEffectType other)
    {
      return ApplyingType == other.ApplyingType && BonusType == other.BonusType && Value == other.Value;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The exact runtime type must match, so a subclass instance never equals a base instance.
      if (obj.GetType() != GetType()) return false;
      return Equals((AllianceTacticsEffectType) obj);
    }

    public override int GetHashCode()
    {
      // Unchecked lets the multiply by 397 wrap on overflow instead of throwing, even in checked
      // builds.
      unchecked
      {
        var hashCode = (int)ApplyingType;
        hashCode = (hashCode*397) ^ (int) BonusType;
        hashCode = (hashCode*397) ^ Value;
        return hashCode;
      }
    }
  }
}
