/*
 * Static tactics limits plus the list of effect types, with a lookup by id that Cache builds.
 * EffectTypesById is skipped by JSON, so Cache must run before GetEffectType.
 */
using System.Collections.Generic;
using Json;
using Assets.Core.Model.Common.Collections;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData
{
  public class AllianceTacticsStaticData
  {
    [Json("b")] public int AllianceBuffsTotal;
    [Json("d")] public int AllianceDebuffsTotal;
    [Json("q")] public int BuffsOfSameTypeTotal;
    [Json("w")] public int DebuffsOfSameTypeTotal;
    [Json("t")] public List<AllianceTacticsEffectType> AllianceEffectTypes;
    [JsonSkip] public Dictionary<long, AllianceTacticsEffectType> EffectTypesById;

    public void Cache()
    {
      // Always starts from a fresh, empty dictionary, so lookups work even when the list is null
      // or empty.
      EffectTypesById = new Dictionary<long, AllianceTacticsEffectType>();
      if (EnumerableUtility.IsNullOrEmpty(AllianceEffectTypes))
        return;
      foreach (var effectType in AllianceEffectTypes)
      {
        // Dictionary.Add throws ArgumentException when two effect types share an Id.
        EffectTypesById.Add(effectType.Id, effectType);
      }
    }

    public AllianceTacticsEffectType GetEffectType(long typeId)
    {
      AllianceTacticsEffectType effect;
      // Returns null for an unknown id instead of throwing.
      if(EffectTypesById.TryGetValue(typeId, out effect))
        return effect;
      return null;
    }
  }
}
