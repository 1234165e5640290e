/*
 * Answers read-only questions about alliance help by combining the player's own help data, taken
 * from UserAllianceData, with the alliance-wide help data, taken from AllianceGameData.
 * AllianceGameData is set in Initialize and nulled in Clear, so alliance-side queries return null,
 * 0 or false until Initialize has run. The feature flag gates both sides: when it is off,
 * UserHelpData and AllianceHelpData are null and most queries fall back to null, 0 or false. Limit
 * checks add the player's open requests to alliance requests on the same target and compare the
 * total with static-data caps. Daily counters count only when stamped with today's UTC server
 * date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Help;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Alliances.Help
{
    public abstract class AllianceHelpWrapperReadOnly : BaseAllianceWrapper
    {
        public readonly UserEvent OnChanged = new UserEvent("AllianceHelpWrapper.OnChanged");

        private readonly UserAccount _accountData;
        protected readonly UserGameData UserGameData;
        protected readonly UserAllianceData UserAllianceData;
        protected readonly UserWrapper User;
        protected AllianceGameData AllianceGameData;
        protected readonly AlliancePermissionWrapper Permissions;
        protected readonly AllianceCityWrapper City;

        /// <summary>
        /// Keyed by help request id. Any entry makes CanRespond return false for that request; this
        /// class only reads the dictionary.
        /// </summary>
        protected readonly Dictionary<long, AllianceHelpResponse> TemporaryHelpResponses;

        /// <summary>
        /// Captures the user-side data at construction, while the alliance-side data arrives later
        /// through Initialize.
        /// </summary>
        protected AllianceHelpWrapperReadOnly(User user, UserWrapper userWrapper, AllianceCityWrapper cityWrapper,
            AlliancePermissionWrapper permissionWrapper)
        {
            _accountData = user.GameData.Account.MustBeUpdatable();
            UserGameData = user.GameData.MustBeUpdatable();
            UserAllianceData = user.GameData.AllianceData.MustBeUpdatable();
            User = userWrapper;
            Permissions = permissionWrapper;
            City = cityWrapper;
            TemporaryHelpResponses = new Dictionary<long, AllianceHelpResponse>();
        }

        /// <summary>
        /// Null whenever the feature is off, which makes every user-side query below return null or
        /// 0.
        /// </summary>
        protected UserAllianceHelpData UserHelpData => AppModel.Settings.Features.AllianceHelp.Enabled
            ? UserAllianceData.AllianceHelpData
            : null;

        /// <summary>
        /// Null unless IsEnabled holds, meaning the feature is on and Initialize has supplied
        /// AllianceGameData.
        /// </summary>
        protected AllianceHelpData AllianceHelpData => IsEnabled ? AllianceGameData.HelpData : null;

        protected override void Initialize(Alliance alliance)
        {
            base.Initialize(alliance);

            AllianceGameData = alliance.GameData.MustBeUpdatable();
        }

        protected override void Clear()
        {
            base.Clear();

            // Once this is null, IsEnabled turns false and the alliance-side queries stop
            // reporting requests.
            AllianceGameData = null;
        }

        /// <summary>
        /// Returns null rather than an empty list when the player has no requests. If requests
        /// exist but none match, FindAll yields an empty list.
        /// </summary>
        public List<UserAllianceHelpRequest> GetUserRequestsByTypeId(AllianceHelpRequestTypeId typeId,
            bool returnCompleted = true)
        {
            var helpRequests = GetUserRequests();
            if (helpRequests.IsNullOrEmpty())
                return null;

            // This relies on the enum order. With returnCompleted the filter includes states up to
            // Completed; without it, only up to Approved.
            var maxState = returnCompleted
                ? AllianceHelpRequestState.Completed
                : AllianceHelpRequestState.Approved;

            return helpRequests.FindAll(r => r.State <= maxState && r.TypeId == typeId);
        }

        /// <summary>
        /// Works on the already filtered alliance list, which excludes expired requests and the
        /// player's own requests. Returns null when that list is null or empty.
        /// </summary>
        public List<AllianceHelpRequest> GetAllianceRequestsByTypeId(AllianceHelpRequestTypeId typeId)
        {
            var helpRequests = GetAllianceRequests();
            if (helpRequests.IsNullOrEmpty())
                return null;

            return helpRequests.FindAll(r => r.TypeId == typeId);
        }

        /// <summary>
        /// Finds the player's request with this Id. With returnCompleted false, requests past
        /// Approved are ignored.
        /// </summary>
        public UserAllianceHelpRequest GetUserRequest(long requestId, bool returnCompleted = true)
        {
            if (UserHelpData == null) return null;

            var maxState = returnCompleted
                ? AllianceHelpRequestState.Completed
                : AllianceHelpRequestState.Approved;

            return UserHelpData.Requests.Find(r => r.Id == requestId && r.State <= maxState);
        }
        
        /// <summary>
        /// Same as GetUserRequest, but matches on PersonalRequestId instead of Id.
        /// </summary>
        public UserAllianceHelpRequest GetUserRequestByPersonalId(long personalRequestId, bool returnCompleted = true)
        {
            if (UserHelpData == null) return null;
            
            var maxState = returnCompleted
                ? AllianceHelpRequestState.Completed
                : AllianceHelpRequestState.Approved;

            return UserHelpData.Requests.Find(r => r.PersonalRequestId == personalRequestId && r.State <= maxState);
        }

        /// <summary>
        /// Returns the stored list itself, so changes a caller makes to it change UserHelpData.
        /// </summary>
        public List<UserAllianceHelpRequest> GetUserRequests()
        {
            return UserHelpData == null ? null : UserHelpData.Requests;
        }

        /// <summary>
        /// Keeps only requests whose ValidUntil is set, is strictly later than the normalized time,
        /// and belong to another user. For example, a request valid until 10:05 is kept at 10:04
        /// and dropped at 10:05. Each call builds a new list.
        /// </summary>
        public List<AllianceHelpRequest> GetAllianceRequests()
        {
            return AllianceHelpData == null || AllianceHelpData.Requests == null
                ? null
                : AllianceHelpData.Requests.FindAll(
                    r => r.ValidUntil != null && r.ValidUntil.Value > User.Normalization.Time && r.UserId != AppModel.UserId);
        }

        /// <summary>
        /// For attack-type requests, alliance requests aimed at the same target count toward the
        /// limit too. For example, with a cap of 2, one open AttackTower request of the player's
        /// plus one alliance request on tower 42 reaches the limit, so the answer is false.
        /// </summary>
        public bool CanCreateNewRequest(AllianceHelpRequestTypeId typeId, long? targetId = null)
        {
            if (!IsEnabled) return false;

            var isLimitReached = false;

            switch (typeId)
            {
                case AllianceHelpRequestTypeId.AttackSector:
                case AllianceHelpRequestTypeId.AttackTower:
                case AllianceHelpRequestTypeId.AttackAllianceCity:
                    isLimitReached = IsLimitReached(typeId, targetId);
                    break;
                default:
                    isLimitReached = IsLimitReached(typeId);
                    break;
            }

            return !isLimitReached && HasRequestPermissions(typeId);
        }

        /// <summary>
        /// Only AttackTower and AttackAllianceCity need the attack permission; AttackSector and
        /// every other type pass.
        /// </summary>
        public bool HasRequestPermissions(AllianceHelpRequestTypeId typeId)
        {
            switch (typeId)
            {
                case AllianceHelpRequestTypeId.AttackTower:
                case AllianceHelpRequestTypeId.AttackAllianceCity:
                    return Permissions.HasPermission(AlliancePermissionType.AttackHelpRequests);
            }

            return true;
        }

        /// <summary>
        /// Reports the limit as reached when the feature is off or the type is missing from static
        /// data, which blocks creation. Without a targetId, only the player's open requests of that
        /// type are counted.
        /// </summary>
        public bool IsLimitReached(AllianceHelpRequestTypeId typeId, long? targetId = null)
        {
            if (!AppModel.Settings.Features.AllianceHelp.Enabled) return true;

            var type = StaticData.Current.AllianceData.AllianceHelpRequestTypes.Find(t => t.TypeId == typeId);
            if (type == null) return true;

            var requestsCount = GetUserRequestsCount(typeId);
            if (targetId != null)
                requestsCount += GetAttackRequestsCount(targetId.Value);

            return requestsCount >= type.MaxSimultaneousRequestsCount;
        }

        /// <summary>
        /// The same value is matched first against the player's request ids, in any state up to
        /// Completed, and then against the EntityId targeted by alliance requests.
        /// </summary>
        public bool HasAttackRequest(long requestId)
        {
            var hasCompleted = GetUserRequest(requestId) != null;
            if (hasCompleted)
                return true;

            return GetAttackRequestsCount(requestId) > 0;
        }

        /// <summary>
        /// Searches all alliance requests, so expired and own requests are included here. The
        /// player may respond only if no temporary response is pending and their id is not in
        /// RespondedUserIds.
        /// </summary>
        public bool CanRespond(long requestId)
        {
            if (!IsEnabled) return false;

            if (AllianceHelpData == null || AllianceHelpData.Requests.IsNullOrEmpty())
                return false;

            var request = AllianceHelpData.Requests.Find(r => r.Id == requestId);
            if (request == null)
                return false;

            AllianceHelpResponse temporaryResponse;
            if (TemporaryHelpResponses.TryGetValue(requestId, out temporaryResponse))
                return false;

            return request.RespondedUserIds.IsNullOrEmpty() || !request.RespondedUserIds.Contains(AppModel.UserId);
        }

        public int GetAllianceRequestsCount(AllianceHelpRequestTypeId typeId)
        {
            var helpRequestsCountByTypeAndTarget = GetAllianceRequestsByTypeId(typeId);
            return helpRequestsCountByTypeAndTarget == null ? 0 : helpRequestsCountByTypeAndTarget.Count;
        }

        public int GetUserRequestsCount(AllianceHelpRequestTypeId typeId)
        {
            // Only open requests count, meaning those in a state below Completed.
            return UserHelpData == null || UserHelpData.Requests.IsNullOrEmpty()
                ? 0
                : UserHelpData.Requests.Count(r => r.TypeId == typeId && r.State < AllianceHelpRequestState.Completed);
        }

        /// <summary>
        /// Sums the player's open requests and the valid alliance requests of other users for this
        /// type.
        /// </summary>
        public int GetRequestsCount(AllianceHelpRequestTypeId typeId)
        {
            return GetUserRequestsCount(typeId) + GetAllianceRequestsCount(typeId);
        }

        /// <summary>
        /// The stored count applies only to today's UTC server date, so the counter drops to 0 at
        /// the day change without being rewritten. For example, Count 5 stamped yesterday returns
        /// 0.
        /// </summary>
        public int GetActualRequestsCreatedCount(AllianceHelpRequestTypeId typeId)
        {
            if (UserHelpData == null) return 0;

            var actualDate = AppModel.ServerTime.UtcNow.Date;
            var requestsCount = UserHelpData.RequestsCountByTypeByDate.FirstOrDefault(i => i.TypeId == typeId);
            if (requestsCount == null) return 0;

            if (requestsCount.ActualDate != actualDate)
                return 0;

            return requestsCount.Count;
        }

        /// <summary>
        /// Counts the valid requests of other users whose attack targets this entity id; requests
        /// without AttackInfo are skipped.
        /// </summary>
        public int GetAttackRequestsCount(long id)
        {
            var helpRequests = GetAllianceRequests();
            return helpRequests.IsNullOrEmpty() ? 0 : helpRequests.Count(x => x.AttackInfo != null && x.AttackInfo.EntityId == id);
        }

        /// <summary>
        /// The user has an open request of this type aimed at the target.
        /// </summary>
        public bool IsOwnRequest(AllianceHelpRequestTypeId typeId, long targetId)
        {
            // Passing false limits the search to requests up to Approved, so completed requests no
            // longer count as own.
            var requests = GetUserRequestsByTypeId(typeId, false);
            return requests != null && requests.Exists(r => r.AttackInfo != null && r.AttackInfo.EntityId == targetId);
        }

        /// <summary>
        /// Today's attack requests have reached the daily cap that AddAttackRequestAllianceHelpCmd
        /// checks.
        /// </summary>
        public bool CheckAttackRequestsLimitReached()
        {
            return GetActualRequestsCreatedCount(AllianceHelpRequestTypeId.Attack) >= StaticData.Current.AllianceData.AllianceHelpMaxAttackRequestsPerUserPerDayCount;
        }

        /// <summary>
        /// Today's responses have reached the daily cap that RespondAllianceHelpCmd checks; a count
        /// stamped with another day reads as 0.
        /// </summary>
        public bool CheckResponsesGivenLimitReached()
        {
            var date = ResponsesGivenActualDate;
            // For example, three responses stamped today against a cap of 3 means the limit is
            // reached, while the same three stamped yesterday count as 0.
            var given = date != null && date.Value.Date == AppModel.ServerTime.UtcNow.Date ? ResponsesGivenCount : 0;
            return given >= StaticData.Current.AllianceData.AllianceHelpMaxResponsesPerUserPerDayCount;
        }

        /// <summary>
        /// Looks up the building level recorded when help was last requested for this building id;
        /// returns null when none is recorded or the feature is off.
        /// </summary>
        public AllianceHelpBuildingShortInfo FindRequestedBuilding(long buildingId)
        {
            return UserHelpData == null
                ? null
                : UserHelpData.LastRequestedBuildingsLevels.Find(b => b.BuildingId == buildingId);
        }

        public int ResponsesGivenCount => UserHelpData == null ? 0 : UserHelpData.ResponsesGivenCount;

        public DateTime? ResponsesGivenActualDate => UserHelpData != null ? UserHelpData.ResponsesGivenCountActualDate : default(DateTime?);

        /// <summary>
        /// Takes the base count from the consulate's level entry and adds the alliance city's
        /// bonus, which is added whenever the city level is above 0, even when the base is 0. For
        /// example, consulate level 3 reads LevelInfos[2]; a base of 4 plus a city bonus of 2 gives
        /// 6.
        /// </summary>
        public int GetMaxResponsesCount()
        {
            var consulate = User.Sector.GetBuildingByType(BuildingTypeId.BuildingIdConsulate, 0);
            // Consulate levels start at 1, hence the -1 index. City levels, below, index
            // CityLevelInfos directly.
            var levelInfo = consulate.Type.BuildingInfo.LevelInfos[consulate.Level - 1];

            // Uses a strict comparison, so an account whose level equals the activation level
            // still gets a base of 0.
            var isAvaibleForUser = _accountData.Level > AppModel.Settings.Features.AllianceHelp.ConslulateActivationUserLevel;
            var maxResponses = isAvaibleForUser ? levelInfo.AllianceHelpMaxMembersAbleToRespond : 0;

            if (City.Level > 0)
            {
                var cityLevelInfo = StaticData.Current.AllianceCityData.CityLevelInfos[City.Level];
                maxResponses += cityLevelInfo.BonusHelpMembers;
            }

            return maxResponses;
        }

        public bool IsEnabled
        {
            get
            {
                if (!AppModel.Settings.Features.AllianceHelp.Enabled) return false;
                if (AllianceGameData == null) return false;

                return true;
            }
        }

        /// <summary>
        /// Throws for objects that are not buildings, and for built objects with no level data. An
        /// unbuilt object with no level data continues to the request checks.
        /// </summary>
        public bool IsBuildingHelpAvailable(SceneObject so)
        {
            if (so == null || so.Type == null || so.Type.BuildingInfo == null)
                throw new InvalidOperationException("Invalid SceneObject for receiving alliance help");

            var levelInfo = so.Type.SaleableInfo.GetLevelInfo(so.Level);

            if (so.IsBuilt && levelInfo == null)
                throw new InvalidOperationException("Invalid SceneObject for receiving alliance help");

            // Help is refused for instant levels with no construction time and for broken
            // buildings.
            if (levelInfo != null && (levelInfo.ConstructionSeconds <= 0 || so.BuildingInfo.Broken))
                return false;

            var request = FindRequestedBuilding(so.Id);
            // Help has already been requested for this building at its current level, so another
            // request is refused.
            if (request != null && request.Level == so.Level)
                return false;

            return CanCreateNewRequest(AllianceHelpRequestTypeId.Buildings);
        }

        /// <summary>
        /// Starts from the sector's resource limit at the current read time and doubles only the
        /// Money part. For example, a money limit of 1000 becomes 2000, while the other resources
        /// stay at their limits.
        /// </summary>
        public Resources GetResourceRequestLimit()
        {
            var time = UserReadGuard.Current;
            var sectorResources =
                NEventBase.CalculateSectorResources(time, UserGameData.NormalizationTime, true);
            var maxResources = sectorResources.Limit;
            maxResources.Money *= 2;

            return maxResources;
        }
    }
}
