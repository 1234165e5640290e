/*
 * Reads alliance missions and blends the server-stored progress with the local user's own,
 * possibly newer, counters. Initialize turns the mission list into the MissionsById dictionary and
 * then nulls the list, so every later lookup goes through the dictionary. The current mission is
 * the one whose id is CurrentMisssionId - 1, and only while it is in progress. For that mission,
 * the progress getters add the gap between the user's counters in user alliance data and the value
 * the alliance has recorded for the local user.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Alliances
{
	public abstract class AllianceMissionWrapperReadOnly : BaseAllianceWrapper
	{
		#region Fields

		protected AllianceGameData AllianceGameData;
		protected UserGameData UserGameData;

		#endregion Fields

		#region Events

		public UserEvent OnChanged = new UserEvent("AllianceMissionWrapper.OnChanged");

		public UserEvent <AllianceMission> OnMissionChanged = new UserEvent<AllianceMission>("AllianceMissionWrapper.OnMissionChanged");

		#endregion Events

		#region C-tor

		protected AllianceMissionWrapperReadOnly(User user)
		{
			this.UserGameData = user.GameData.MustBeUpdatable();
		}

		protected override void Initialize(Alliance alliance)
		{
			base.Initialize(alliance);
			this.AllianceGameData = alliance.GameData.MustBeUpdatable();
			if (this.AllianceGameData != null && this.AllianceGameData.MissionData != null && this.AllianceGameData.MissionData.Missions != null)
			{
				// ToDictionary throws if two missions share an Id. Nulling the list afterwards
				// means a repeat Initialize keeps the existing dictionary instead of rebuilding
				// it.
				this.AllianceGameData.MissionData.MissionsById = this.AllianceGameData.MissionData.Missions.ToDictionary(m => m.Id);
				this.AllianceGameData.MissionData.Missions = null;
			}
		}

		protected override void Clear()
		{
			base.Clear();

			this.AllianceGameData = null;
		}

		#endregion C-tor

		#region Public Methods

		public IEnumerable <AllianceMission> GetAllianceMissions()
		{
			// HasData is also false for an empty dictionary, so callers get an empty sequence
			// rather than null.
			if (!this.HasData())
				return Enumerable.Empty <AllianceMission>();

			return this.AllianceGameData.MissionData.MissionsById.Values;
		}

		public AllianceMission GetAllianceMission(long id)
		{
			if (!this.HasData())
				return null;

			AllianceMission mission;
			this.AllianceGameData.MissionData.MissionsById.TryGetValue(id, out mission);
			return mission;
		}

		public AllianceMission GetLastAllianceMission()
		{
			if (!this.HasData()) return null;
			// Assumes mission ids run one below CurrentMisssionId. For example, CurrentMisssionId
			// 8 looks up mission 7 and yields null if it is absent.
			return this.GetAllianceMission(this.AllianceGameData.MissionData.CurrentMisssionId - 1);
		}

		public AllianceMission GetCurrentMission()
		{
			var mission = this.GetLastAllianceMission();
			if (mission == null || mission.MissionState != AllianceMissionState.InProgress)
				return null;
			return mission;
		}

		public AllianceMissionForUser GetUserAllianceMission(long allianceId, long missionId)
		{
			if (this.UserGameData.AllianceData == null || this.UserGameData.AllianceData.AllianceMissions == null)
				return null;
			// List.Find returns the first entry matching both the alliance id and the mission id,
			// or null.
			return this.UserGameData.AllianceData.AllianceMissions.Find(m => m.AllianceId == allianceId && m.MissionId == missionId);
		}

		private bool HasData()
		{
			return this.AllianceGameData != null && this.AllianceGameData.MissionData != null && this.AllianceGameData.MissionData.MissionsById != null && this.AllianceGameData.MissionData.MissionsById.Count > 0;
		}

		/// <summary>
		/// Only the in-progress mission gets the local delta. For example, a stored Value of 100
		/// with a user counter of 30 and an alliance-recorded 25 gives 105. Other missions return
		/// Value unchanged.
		/// </summary>
		public double GetAllProgress(AllianceMission mission)
		{
			var lastMission = this.GetCurrentMission();
			if (lastMission == null)
				return mission.Value;

			return mission.Id == lastMission.Id ? mission.Value + this.GetDiffProgress(lastMission.StatsType) : mission.Value;
		}

		public double GetUserProgress(AllianceMission mission, long userId)
		{
			var lastMission = this.GetCurrentMission();
			if (lastMission == null)
				return 0;
			
			// A missing user entry or a null ValueByUser dictionary yields 0.
			var userValue = this.TryGetValue(userId, mission.ValueByUser);
			
			if (mission.Id != lastMission.Id)
				return userValue;

			// Other members see only the stored value, because the local delta belongs to
			// AppModel.UserId alone.
			return userId != AppModel.UserId ? userValue : userValue + this.GetDiffProgress(lastMission.StatsType);
		}

		/// <summary>
		/// The result is negative when the alliance has recorded more than the user's own counter
		/// holds.
		/// </summary>
		private double GetDiffProgress(AllianceMissionStatsType type)
		{
			var userProgress = this.GetUserProgress(type);
			var allianceProgress = this.GetAllianceProgress(type);
			return userProgress - allianceProgress;
		}

		/// <summary>
		/// Maps each stats type to the matching user counter. TroopsTrained uses power points,
		/// which AllianceMissionWrapper.ProcessBuyTroops accumulates. Unknown types give 0.
		/// </summary>
		private double GetUserProgress(AllianceMissionStatsType type)
		{
			if (this.UserGameData.AllianceData == null)
				return 0;

			var userAllianceData = this.UserGameData.AllianceData;

			switch (type)
			{
				case AllianceMissionStatsType.TroopsTrained:
					return userAllianceData.TroopsTrainedPowerPoints;

				case AllianceMissionStatsType.RaidLocationsCompleted:
					return userAllianceData.RaidLocationsCompleted;

				case AllianceMissionStatsType.ResourcesRobbed:
					return userAllianceData.ResourcesRobbed;

				case AllianceMissionStatsType.DailyQuestsCompleted:
					return userAllianceData.DailyQuestsCompleted;

				case AllianceMissionStatsType.TroopsKilled:
					return userAllianceData.OpponentLossesPowerPoints;

				default:
					return 0;
			}
		}

		/// <summary>
		/// Always reads the entry for AppModel.UserId, matching the user-side counters it is
		/// subtracted from.
		/// </summary>
		private double GetAllianceProgress(AllianceMissionStatsType type)
		{
			if (this.AllianceGameData == null || this.AllianceGameData.AchievementData == null)
				return 0;
			var allianceAchievementData = this.AllianceGameData.AchievementData;

			switch (type)
			{
				case AllianceMissionStatsType.TroopsTrained:
					return this.TryGetValue(AppModel.UserId, allianceAchievementData.TroopsTrainedByUser);

				case AllianceMissionStatsType.RaidLocationsCompleted:
					return this.TryGetValue(AppModel.UserId, allianceAchievementData.RaidLocationsCompletedByUser);

				case AllianceMissionStatsType.ResourcesRobbed:
					return this.TryGetValue(AppModel.UserId, allianceAchievementData.ResourcesRobbedByUser);

				case AllianceMissionStatsType.DailyQuestsCompleted:
					return this.TryGetValue(AppModel.UserId, allianceAchievementData.DailyQuestsCompletedByUser);

				case AllianceMissionStatsType.TroopsKilled:
					return this.TryGetValue(AppModel.UserId, allianceAchievementData.OpponentLossesPowerPointsByUser);

				default:
					return 0;
			}
		}

		/// <summary>
		/// Returns default(T), 0 for numbers, when the dictionary is null or the key is absent.
		/// </summary>
		private T TryGetValue <T>(long key, Dictionary <long, T> dict)
		{
			if (dict == null) return default(T);
			T v;
			dict.TryGetValue(key, out v);
			return v;
		}

		#endregion Public Methods
	}
}
