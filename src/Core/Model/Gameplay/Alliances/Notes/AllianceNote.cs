/*
 * Serializable summary of one alliance, mapped field by field to short JSON keys. It has no logic
 * and implements INote with a long Id.
 */
using System;
using System.Collections.Generic;
using Json;

using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Tactics;

namespace Assets.Core.Model.Gameplay.Alliances.Notes
{
  public class AllianceNote : INote<long>
  {
    [Json("i")] public long Id { get; set; }
    [Json("g")] public int SegmentId;
    [Json("v")] public long Revision;
    [Json("o")] public long OwnerUserId;
    [Json("a")] public string Name;
    [Json("f")] public string Logo;
    [Json("m")] public long MembersCount;
    [Json("l")] public long MembersLimit;
    [Json("y")] public AllianceAcademyData AcademyData;
    /// <summary>
    /// Language (key n) and AllianceLanguage (key u) are separate fields with separate keys.
    /// </summary>
    [Json("n")] public Language Language;
    [Json("z")] public int MobilizersAddedCount;
    [Json("x")] public int MembersAddedByMobilizersCnt;
    /// <summary>
    /// Nullable, so it may be absent in the JSON.
    /// </summary>
    [Json("r")] public int? RequiredMemberLevel;
    [Json("c")] public int[] CompletedAchievementLevels;
    [Json("e")] public long TowersCount;
    [Json("w")] public int ChallengesCount;
    [Json("u")] public Language AllianceLanguage;
    /// <summary>
    /// Both times are nullable and stay null when not sent.
    /// </summary>
    [Json("b")] public DateTime? CreationTime;
    [Json("h")] public DateTime? DeletionTime;
    [Json("s")] public string ShortName;
    [Json("ac")] public long? AllianceCityId;
    /// <summary>
    /// Uses the same effect type as AllianceTacticsData.ActiveEffects.
    /// </summary>
    [Json("te")] public List<AllianceTacticsEffect> ActiveTacticsEffects;
    /// <summary>
    /// Holds TacticsEffectsBonuses entries, the type stored in AllianceTacticsData.EffectsBonuses.
    /// </summary>
    [Json("tb")] public List<TacticsEffectsBonuses> ActiveTacticsBunuses;
  }
}
