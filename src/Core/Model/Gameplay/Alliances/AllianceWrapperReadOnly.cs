/*
 * Gives a read-only view of the current user's alliance by combining the user's own alliance
 * record (id, rank, join and trial dates, requests, invitations) with the loaded Alliance object's
 * game data. The constructor builds eight nested wrappers and registers each with AddNested. It
 * shares the city and permission wrappers with the help wrapper. Initialize and Clear run the base
 * behaviour and then enqueue OnChanged. Many properties read Alliance directly, while HasAlliance,
 * UserInAlliance and IsLoading tell apart having no alliance id, having an id with nothing loaded,
 * and being loaded. Static helpers gather distinct user, alliance and tower ids from game data.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Help;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Alliances
{
	public abstract class AllianceWrapperReadOnly : BaseAllianceWrapper
	{
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Level threshold for GetTowerUpdateLimit: a user at exactly this level already gets the
		/// higher-level maximum.
		/// </summary>
		public const int TowerUpdatesLimitLevel = 50;

		/// <summary>
		/// Queued rather than raised on the spot, each time an alliance is initialized or cleared.
		/// </summary>
		public readonly UserEvent OnChanged = new UserEvent("Alliance.OnChanged");
		
		protected readonly UserWrapper User;

		protected readonly UserAllianceData UserAllianceData;

		protected readonly UserCommonData CommonData;
		
		protected Alliance Alliance;

		protected AllianceWrapperReadOnly(User user, UserWrapper userWrapper)
		{
			Alliance = null;

			// Both user data blocks are kept for the wrapper's lifetime, so the user-side
			// properties below work even while no Alliance is loaded.
			UserAllianceData = UpdatableUtils.MustBeUpdatable(user.GameData.AllianceData);
			CommonData = UpdatableUtils.MustBeUpdatable(user.GameData.CommonData);

			// Held in locals of their concrete types because Help needs these same instances,
			// while the public properties expose the read-only types.
			AllianceCityWrapper cityWrapper = new AllianceCityWrapper(user, userWrapper);
			AlliancePermissionWrapper permissionWrapper = new AlliancePermissionWrapper(userWrapper);
			
			Membership = new MembershipWrapper();
			AddNested(Membership);
			
			Permissions = permissionWrapper;
			AddNested(Permissions);
			
			Towers = new AllianceTowerWrapper();
			AddNested(Towers);
			
			Missions = new AllianceMissionWrapper(user);
			AddNested(Missions);
			
			Chat = new AllianceChatWrapper(user);
			AddNested(Chat);
			
			City = cityWrapper;
			AddNested(City);
			
			// Tactics is handed this wrapper itself.
			Tactics = new AllianceTacticsWrapper(user, userWrapper, this);
			AddNested(Tactics);
			
			Help = new AllianceHelpWrapper(user, userWrapper, cityWrapper, permissionWrapper);
			AddNested(Help);
			User = userWrapper;
		}

		/// <summary>
		/// OnChanged is enqueued only after the base call finishes, so handlers run against the
		/// newly set alliance state.
		/// </summary>
		protected override void Initialize(Alliance alliance)
		{
			base.Initialize(alliance);
			OnChanged.Enqueue();
		}

		protected override void Clear()
		{
			base.Clear();
			OnChanged.Enqueue();
		}

		public AllianceAppearanceData Appearance
		{
			get { return Alliance.GameData.AppearanceData; }
		}
		
		public AllianceDiplomacyData Diplomacy
		{
			get { return Alliance.GameData.DiplomacyData; }
		}
		
		public AllianceAchievementData Achievement
		{
			get { return Alliance.GameData.AchievementData; }
		}
		
		public AllianceMessageData Message
		{
			get { return Alliance.GameData.MessageData; }
		}
		
		public AllianceAcademyData Academy
		{
			get { return Alliance.GameData.AcademyData; }
		}
		
		public MembershipWrapperReadOnly Membership { get; private set; }
		public AlliancePermissionWrapperReadOnly Permissions { get; private set; }
		public AllianceTowerWrapperReadOnly Towers { get; private set; }
		public AllianceMissionWrapperReadOnly Missions { get; private set; }
		public AllianceChatWrapperReadOnly Chat { get; private set; }
		public AllianceCityWrapperReadonly City { get; private set; }
		public AllianceTacticsWrapperReadOnly Tactics { get; private set; }
		public AllianceHelpWrapperReadOnly Help { get; private set; }

		public bool HasAlliance
		{
			// Both conditions must hold: with an alliance id but no loaded Alliance this is false
			// and IsLoading is true instead.
			get { return UserAllianceData.AllianceId != null && Alliance != null; }
		}

		public bool UserInAlliance
		{
			get { return UserAllianceData.AllianceId != null; }
		}

		public bool IsActive
		{
			// Needs a loaded alliance and a rank whose numeric value is below 1000; a rank at 1000
			// or above makes this false even for a loaded alliance.
			get { return HasAlliance && UserRankId != null && (int)UserRankId.Value < 1000; }
		}

		public bool IsLoading
		{
			get { return Alliance == null && UserAllianceData.AllianceId != null; }
		}

		/// <summary>
		/// This and the other accessors that dereference Alliance throw NullReferenceException when
		/// it is null, so callers should check HasAlliance first.
		/// </summary>
		public int SegmentId
		{
			get { return Alliance.SegmentId; }
		}

		public Int64 Revision
		{
			get { return Alliance.GameData.Revision; }
		}

		public string Name
		{
			get { return Alliance.Name; }
		}

		public string ShortName
		{
			get { return Alliance.GameData.AppearanceData.ShortName; }
		}

		public Int64 Id
		{
			get { return Alliance.Id; }
		}

		public Int64? UserAllianceId
		{
			get { return UserAllianceData.AllianceId; }
		}

		public bool DeletionInProgress
		{
			get { return Alliance.GameData.DeletionInProgress; }
		}

		public DateTime? DeletionTime
		{
			get { return Alliance.GameData.DeletionTime; }
		}

		public int TowerUpdatesToday
		{
			get { return UserAllianceData.TowerUpdatesToday; }
		}
		
		public bool UserIsTrial
		{
			// True only when a trial end date is set and lies strictly after the user's normalized
			// time; a null or already passed date gives false.
			get { return UserTrialFinishExpectedDate != null && UserTrialFinishExpectedDate > User.Normalization.Time; }
		}

		public bool IsAllianceLead
		{
			get { return UserAllianceData.RankId != null && UserAllianceData.RankId.Value == AllianceMemberRankId.Leader; }
		}

		public AllianceMemberRankId? UserRankId
		{
			get { return UserAllianceData.RankId; }
		}

		public AllianceMember CurrentMember
		{
			get { return Membership.GetMember(AppModel.UserId); }
		}

		public DateTime? UserJoinDate
		{
			get { return UserAllianceData.JoinDate; }
		}

		public DateTime? UserTrialFinishExpectedDate
		{
			get { return UserAllianceData.TrialFinishExpectedDate; }
		} 
		
		public DateTime? CreationTime
		{
			// Unlike the other alliance accessors, this returns null instead of throwing when no
			// alliance is loaded.
			get { return HasAlliance ? Alliance.GameData.CreationTime : null; }
		}

		public ReadOnlyCollection<UserAllianceRequest> UserAllianceRequests
		{
			// AsReadOnly wraps the live list, so callers cannot modify it through the wrapper but
			// do see later changes to the underlying data.
			get { return UserAllianceData.Requests.AsReadOnly(); }
		}

		public ReadOnlyCollection<UserAllianceInvitation> UserAllianceInvitations
		{
			get { return UserAllianceData.Invitations.AsReadOnly(); }
		}

		public int RatingLevelPosition
		{
			get { return Alliance.RatingLevelPos; }
		}
		
		public double RatingValue
		{
			get { return Alliance.RatingValue; }
		}

		public bool HasOneOfThreeLowRangs
		{
			get { return CheckIsOneOfThreeLowRangs(CurrentMember); }
		}

		/// <summary>
		/// Matches four ranks: Invited, Trainee, Recruit and Staff. A null member gives false.
		/// </summary>
		public bool CheckIsOneOfThreeLowRangs(AllianceMember member)
		{
			return member != null && (
				member.RankId == AllianceMemberRankId.Invited ||
				member.RankId == AllianceMemberRankId.Trainee ||
				member.RankId == AllianceMemberRankId.Recruit ||
				member.RankId == AllianceMemberRankId.Staff);
		}

		public DateTime? LastJoinAcademyAskTime
		{
			get { return CommonData.LastJoinAcademyAskTime; }
		}

		public List<Int64> GetKnownUserIds()
		{
			// Returns an empty list instead of throwing when no alliance is loaded.
			return Alliance == null ? new List<Int64>() : GetKnownUserIds(Alliance.GameData);
		}
		
		public static List<Int64> GetKnownUserIds(AllianceGameData gameData)
		{
			// The set removes duplicates, so a user who is both a member and in the resource
			// history is listed once. The order of the returned list is not defined.
			HashSet<Int64> knownIds = new HashSet<Int64>();

			// Each source list is checked for null on its own, so a missing section is skipped
			// without affecting the others.
			if (gameData.MembershipData.Members != null)
				foreach (var member in gameData.MembershipData.Members)
					knownIds.Add(member.UserId);

			if (gameData.MembershipData.InvitationsSent != null)
				foreach (var invitation in gameData.MembershipData.InvitationsSent)
					knownIds.Add(invitation.UserId);

			if (gameData.MembershipData.RequestsReceived != null)
				foreach (var request in gameData.MembershipData.RequestsReceived)
					knownIds.Add(request.UserId);

			if (gameData.AllianceCityData != null)
			{
				var ah = gameData.AllianceCityData.ResourcesHistory;
				if (ah != null)
				{
					if (ah.Items != null)
					{
						// A history item may carry a resource purchase, a city upgrade, both or
						// neither, and each present one adds its user.
						foreach (var a in ah.Items)
						{
							if (a.ResourcesBuy != null)
								knownIds.Add(a.ResourcesBuy.UserId);
							if (a.CityUpgrade != null)
								knownIds.Add(a.CityUpgrade.UserId);
						}
					}
				}
			}
			
			return knownIds.ToList();
		}

		public List<Int64> GetKnownAllianceIds()
		{
			return Alliance == null ? new List<Int64>() : GetKnownAllianceIds(Alliance.GameData.KnownAllianceData);
		}
		
		public static List<Int64> GetKnownAllianceIds(KnownAllianceData knownData)
		{
			HashSet<Int64> knownIds = new HashSet<Int64>();

			// A null block yields an empty list.
			if (knownData == null)
				return knownIds.ToList();
			
			// Collects the known alliances themselves plus the sender alliances of incoming
			// requests.
			foreach (var ka in knownData.KnownAlliances)
				knownIds.Add(ka.AllianceId);
			
			foreach (var kar in knownData.KnownAllianceRequests)
				knownIds.Add(kar.FromAllianceId);
			
			return knownIds.ToList();
		}

		public static List<Int64> GetKnownTowerIds(AllianceTowerData towerData)
		{
			// Copies the ids into a new list, so changing the result leaves the tower data
			// untouched. Unlike the other helpers, duplicates are kept.
			return towerData == null ? new List<Int64>() : new List<Int64>(towerData.OccupiedTowerIds);
		}
		
		public int GetTowerUpdateLimit()
		{
			// For example, level 49 uses MaximumTowerUpdatesBelow50Level, while level 50 or higher
			// uses MaximumTowerUpdatesAbove50Level.
			return User.Experience.Level >= TowerUpdatesLimitLevel
				       ? StaticData.Current.AllianceData.MaximumTowerUpdatesAbove50Level
				       : StaticData.Current.AllianceData.MaximumTowerUpdatesBelow50Level;
		}
	}
}
