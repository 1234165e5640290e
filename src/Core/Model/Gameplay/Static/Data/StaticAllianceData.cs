/*
 * Holds static alliance settings read from JSON under short keys. These cover creation and
 * renaming prices, size, membership and request limits, mobilizer parameters, daily message and
 * help limits, tower update caps, rank permissions, tactics data, mission step tables and
 * achievement types. The only behavior is GetAchievementType, which searches AchievementTypes by
 * type id.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Core.Model.Gameplay.Achievements;
	using Assets.Core.Model.Gameplay.Alliances.Data;
	using Assets.Core.Model.Gameplay.Alliances.Help.Data;
	using Assets.Core.Model.Gameplay.Alliances.Tactics;
	using AllianceEffectsStaticData = Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
	using Assets.Core.Model.Gameplay.Common;
	using Json;
	
	public class StaticAllianceData
	{
		[JsonAttribute("p")]
		public long AllianceCreationGoldMoneyPrice;
		
		[JsonAttribute("a")]
		public long AllianceCreationAdvancedLogoPrice;
		
		[JsonAttribute("c")]
		public int DefaultAllianceSize;
		
		[JsonAttribute("m")]
		public int MaximumUserPendingRequestsNumber;
		
		[JsonAttribute("i")]
		public int MaximumInvitationsNumber;
		
		[JsonAttribute("q")]
		public int MaximumRequestsNumber;
		
		[JsonAttribute("g")]
		public int GlobalStatusesLimit;
		
		[JsonAttribute("l")]
		public int MinimumMemberLevel;
		
		[JsonAttribute("x")]
		public int MinimumOwnerLevel;
		
		[JsonAttribute("y")]
		public int DiplomacyInfoItemsLimit;
		
		[JsonAttribute("mc")]
		public int MobilizersNeededForUpgrade;
		
		[JsonAttribute("mm")]
		public int MaxMemebersAddedByMobilizers;
		
		[JsonAttribute("ml")]
		public int FirstMobilzerUserLevel;
		
		[JsonAttribute("mlp")]
		public int MobilizerLevelPeriod;
		
		[JsonAttribute("mco")]
		public int MobilizerCount;
		
		[JsonAttribute("ll")]
		public int LeaderMessagesDailyLimit;
		
		[JsonAttribute("dl")]
		public int DeputyMessagesDailyLimit;
		
		[JsonAttribute("e")]
		public AllianceExtension[] AllianceExtensions;
		
		[JsonAttribute("t")]
		public AllianceAchievementType[] AchievementTypes;
		
		/// <summary>
		/// GetAchievementType does not consult this list, so a type listed here is still returned
		/// by it.
		/// </summary>
		[JsonAttribute("da")]
		public int[] DisabledAchievementTypes;
		
		[JsonAttribute("ub")]
		public int MaximumTowerUpdatesBelow50Level;
		
		[JsonAttribute("ua")]
		public int MaximumTowerUpdatesAbove50Level;
		
		[JsonAttribute("d")]
		public int TrialPeriodHours;
		
		[JsonAttribute("r")]
		public Resources RenamingPrice;
		
		[JsonAttribute("rp")]
		public Dictionary<int, int> PermissionByRank;
		
		/// <summary>
		/// This type is nested inside AllianceEffectsStaticData, which is reached through the using
		/// alias above.
		/// </summary>
		[JsonAttribute("ae")]
		public AllianceEffectsStaticData.AllianceTacticsStaticData TacticsData;
		
		[JsonAttribute("sbt")]
		public Dictionary<int, List<double>> MissionStepsByStatsType;
		
		[JsonAttribute("bbs")]
		public List<int> MissionItemIdByStep;
		
		[JsonAttribute("tmr")]
		public AllianceMemberRankId TowerMinRankVisibility;
		
		[JsonAttribute("ahr")]
		public int AllianceHelpMaxResponsesPerUserPerDayCount;
		
		[JsonAttribute("ahq")]
		public int AllianceHelpMaxAttackRequestsPerUserPerDayCount;
		
		[JsonAttribute("aht")]
		public List<AllianceHelpRequestType> AllianceHelpRequestTypes;
		
		public StaticAllianceData()
		{
			return;
		}
		
		public AllianceAchievementType GetAchievementType(AllianceAchievementTypeId typeId)
		{
			// SingleOrDefault returns null when nothing matches, but throws when two entries share
			// a type id. Its LINQ call throws ArgumentNullException if AchievementTypes is null.
			return this.AchievementTypes.SingleOrDefault(at => at.TypeId == typeId);
		}
	}
}
