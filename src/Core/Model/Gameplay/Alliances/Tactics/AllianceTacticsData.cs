/*
 * JSON data classes for alliance tactics. They cover the tactics record (prototype ids,
 * per-tournament bonus entries and active effects) and each bonus entry. They also cover a timed
 * effect carrying the applying alliance's id, and the normalizable history state. They hold data
 * only and have no methods.
 */
using System;
using System.Collections.Generic;
using Json;

using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.Model.Gameplay.Alliances.Tactics.Normalization;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics
{
  public class AllianceTacticsData
  {
    /// <summary>
    /// Entries are nullable ints, so the list may contain nulls.
    /// </summary>
    [Json("p")] public List<int?> PrototypeIds;
    [Json("b")] public List<TacticsEffectsBonuses> EffectsBonuses;
    [Json("e")] public List<AllianceTacticsEffect> ActiveEffects;
  }

  public class TacticsEffectsBonuses
  {
    [Json("t")] public int TournamentPrototypeId;
    /// <summary>
    /// Nullable, so it is null when the JSON has no value.
    /// </summary>
    [Json("p")] public int? MaxDebuffsNumber;
    [Json("e")] public DateTime ExpirationDate;
    [Json("b")] public int BuffsCount;
    [Json("d")] public int DebuffsCount;
    [Json("l")] public int League;
  }

  public class AllianceTacticsEffect
  {
    [Json("e")] public long TypeId;
    [Json("t")] public long TournamentPrototypeId;
    [Json("a")] public long ApplierAllianceId;
    /// <summary>
    /// FromTime and ToTime bound the period of the effect.
    /// </summary>
    [Json("f")] public DateTime FromTime;
    [Json("d")] public DateTime ToTime;
  }

  public class AllianceTacticsNormalizableData
  {
    [Json("u")] public DateTime UpdateTime;
    [Json("h")] public List<HistoryItem> HistoryItems;
    [Json("d")] public List<HistoryDelta> HistoryDeltas;
  }
}
