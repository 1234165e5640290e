/*
 * Tournament condition data read from JSON: rating positions for the user, the super league and
 * the alliance, league and group, and gathered statistics and points for the user and alliance. It
 * also holds global and alliance multipliers, start and end dates, an alliance filter, alliance
 * resources and tactics bonuses. AllianceOverallTagType is the only computed member.
 */
#region

using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static.Data;
using Json;

#endregion

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionTournament {
      /// <summary>
      /// The three rating positions are initialized to -1 rather than 0.
      /// </summary>
      [JsonAttribute("rp")] public int UserRatingPosition = -1;
      [JsonAttribute("slp")] public int SuperLeagueRatingPosition = -1;
      [JsonAttribute("arp")] public int AllianceRatingPosition = -1;
      [JsonAttribute("l")] public int UserLeague;
      [JsonAttribute("g")] public int? UserGroup;

      [JsonAttribute("ts")] public bool SetTournamentStats;
      [JsonAttribute("al")] public int AllianceLeague;
      [JsonAttribute("amc")] public long AllianceMembersCount;
      [JsonAttribute("gp")] public List<TournamentStatisticsItem> GatheredUserPoints;
      [JsonAttribute("au")] public double AllianceUserPoints;
      [JsonAttribute("ga")] public long AllianceOverallPoints;
      [JsonAttribute("rt")] public long? AllianceOverallTag;

      /// <summary>
      /// Overall points and both multipliers are stored as given, under go, gm and am, with no
      /// arithmetic in this class.
      /// </summary>
      [JsonAttribute("go")] public long OverallPoints;
      [JsonAttribute("gm")] public double GlobalMultiplier;
      [JsonAttribute("am")] public double AllianceMultiplier;
      [JsonAttribute("sd")] public DateTime TournamentStartDate;
      [JsonAttribute("ed")] public DateTime TournamentEndDate;
	    [JsonAttribute("af")] public EventAllianceFilter AllianceFilter;
      [JsonAttribute("ar")] public AllianceResources AllianceResources;
      [JsonAttribute("at")] public AllianceTacticsBonuses AllianceTacticsBonuses;

    /// <summary>
    /// Derived from AllianceOverallTag: null and zero or below give None, and above zero gives
    /// KeptOwnFlag; e.g. -3 is None and 7 is KeptOwnFlag.
    /// </summary>
    public AllianceOverallTagType AllianceOverallTagType {
      get {
        if(!AllianceOverallTag.HasValue) {
          return AllianceOverallTagType.None;
        }
        return AllianceOverallTag.Value <= 0 ? AllianceOverallTagType.None : AllianceOverallTagType.KeptOwnFlag;
      }
    }
  }
}
