using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
	/// <summary>
	/// Alliance mission pictures, the mission the alliance has just completed, and the sorting of
	/// the members' mission ratings.
	/// </summary>
	public static class AllianceMissionsHelper
	{
		/// <summary>
		/// Keys follow the order of TournamentAllianceMembersRatingContext.SortType: points, rank,
		/// level, name.
		/// </summary>
		public static readonly SortedDictionary<int, string> SortingListStrings = new SortedDictionary<int, string>
		{
			{ 0, "forms-allianceMembers-sort-byPoints" },
			{ 1, "forms-allianceMembers-sort-byRank" },
			{ 2, "forms-allianceMembers-sort-byLevel" },
			{ 3, "forms-allianceMembers-sort-byName" },
		};

		/// <summary>
		/// The banner over the mission form, e.g. "alliance_mission_banner_1" for trained troops.
		/// </summary>
		public static string GetBannerName(AllianceMissionStatsType statsType)
		{
			return "alliance_mission_banner_" + (int)statsType;
		}

		/// <summary>
		/// The small picture of a mission in lists and notifications.
		/// </summary>
		public static string GetBannerPreviewName(AllianceMissionStatsType statsType)
		{
			return "alliance_mission_preview_" + (int)statsType;
		}

		public static AllianceMissionStatsType GetMissionStats(UserReadGuard user, long missionId)
		{
			return user.Alliance.Missions.GetAllianceMission(missionId).StatsType;
		}

		/// <summary>
		/// The alliance's last mission when it is completed; null while it runs or when there is
		/// none.
		/// </summary>
		public static AllianceMission GetCompletedAllianceMission(UserReadGuard user)
		{
			var mission = user.Alliance.Missions.GetLastAllianceMission();
			return mission != null && mission.MissionState == AllianceMissionState.Completed ? mission : null;
		}
	}
}
