using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Alliances.Help
{
    /// <summary>
	/// Класс-обертка над данными запросов на помощь игрока.
	/// </summary>
    public class AllianceHelpWrapper : AllianceHelpWrapperReadOnly
    {
        /// <summary>
        /// Writable side of the read-only help wrapper. Members that go through
        /// GetOrInitUserHelpData create missing data and throw while the feature is off; the rest
        /// skip silently when there is no data.
        /// </summary>
        public AllianceHelpWrapper(User user, UserWrapper userWrapper, 
            AllianceCityWrapper cityWrapper, 
            AlliancePermissionWrapper permissionWrapper) :
		        base(user, userWrapper, cityWrapper, permissionWrapper)
        {
        }

        #region setters

        /// <summary>
        /// ID следующего запроса.
        /// </summary>
        public long NextRequestId
        {
            // Reads 0 while no help data exists; setting the value creates the data.
            get { return UserHelpData == null ? 0 : UserHelpData.NextPersonalId; }
            set
            {
				var data = GetOrInitUserHelpData();
				data.NextPersonalId = value;
            }
        }

        /// <summary>
        /// Добавить пользовательский запрос.
        /// </summary>
        public void AddUserRequest(UserAllianceHelpRequest request)
        {
			// The personal id counter moves before the request is stored. UndoAddUserRequest
			// reverses both steps, so it must get the same instance that was added.
			var data = GetOrInitUserHelpData();
			data.NextPersonalId++;
            data.Requests.Add(request);
        }

        /// <summary>
        /// Отменить добавление запроса.
        /// </summary>
        public void UndoAddUserRequest(UserAllianceHelpRequest request)
        {            
			if (UserHelpData == null)
				return;

			UserHelpData.NextPersonalId--;
			UserHelpData.Requests.Remove(request);
        }

		/// <summary>
		/// Works on the alliance-wide list, not on the player's own requests; every entry with this
		/// id is removed.
		/// </summary>
		public void RemoveAllianceRequest(long requestId)
		{
			if (AllianceHelpData == null)
				return;

			AllianceHelpData.Requests.RemoveAll(r => r.Id == requestId);
		}

		/// <summary>
		/// Удалить пользовательский запрос.
		/// </summary>
		public void RemoveUserRequest(long requestId)
		{
			if (UserHelpData == null)
				return;

			UserHelpData.Requests.RemoveAll(r => r.Id == requestId);
		}

		/// <summary>
		/// Удалить пользовательский запрос.
		/// </summary>
		public void RemoveUserRequestByPersonal(long personalRequsetId)
		{
			if (UserHelpData == null)
				return;

			// Matches on PersonalRequestId rather than Id; every match is removed.
			UserHelpData.Requests.RemoveAll(r => r.PersonalRequestId == personalRequsetId);
		}

		/// <summary>
		/// Удалить запросы, удовлетворяющие условию
		/// </summary>
		public int RemoveUserRequests(Predicate<UserAllianceHelpRequest> match)
		{
			if (UserHelpData != null)
				return UserHelpData.Requests.RemoveAll(match);

			return 0;
		}

		/// <summary>
		/// Добавить запрос по строительству постройки.
		/// </summary>
		public void AddRequestedBuilding(AllianceHelpBuildingShortInfo info)
		{
			if (UserHelpData != null)
				UserHelpData.LastRequestedBuildingsLevels.Add(info);
		}

		/// <summary>
		/// Удалить запрос по строительству постройки.
		/// </summary>
		public void RemoveRequestedBuilding(long buildingId)
		{
			// Removes every stored entry for this building, whatever its level.
			if (UserHelpData != null)
				UserHelpData.LastRequestedBuildingsLevels.RemoveAll(i => i.BuildingId == buildingId);
		}

		#region responses

		/// <summary>
		/// Количество предоставленной помощи.
		/// </summary>
		public new int ResponsesGivenCount
		{
			get { return base.ResponsesGivenCount; }
			set
			{
				// Without help data the value is dropped, and the getter keeps returning the base
				// value.
				if (UserHelpData != null)
					UserHelpData.ResponsesGivenCount = value;
			}
		}

		/// <summary>
		/// Дата актуальности количество предоставленной помощи.
		/// </summary>
		public new DateTime? ResponsesGivenActualDate
		{
			get { return base.ResponsesGivenActualDate; }
			set
			{
				if (UserHelpData != null)
					UserHelpData.ResponsesGivenCountActualDate = value;
			}
		}

		#endregion

		#region requests

		/// <summary>
		/// Добавить создание запроса указанного типа.
		/// </summary>
		public void IncrementRequestsCreatedCount(AllianceHelpRequestTypeId typeId)
		{
			var data = GetOrInitUserHelpData();

			// The counter restarts at 1 whenever the stored ActualDate differs from the current
			// server day; only an equal value adds to the existing count.
			var actualDate = AppModel.ServerTime.UtcNow.Date;
			var typeInfo = data.RequestsCountByTypeByDate.Find(i => i.TypeId == typeId);
			if (typeInfo == null)
			{
				typeInfo = new AllianceHelpTypeCountInfo
				{
					TypeId = typeId,
					ActualDate = actualDate,
					Count = 1
				};
				data.RequestsCountByTypeByDate.Add(typeInfo);
			}
			else
			{
				if (typeInfo.ActualDate != actualDate)
				{
					typeInfo.ActualDate = actualDate;
					typeInfo.Count = 1;
				}
				else typeInfo.Count++;
			}
		}

		/// <summary>
		/// Отменить создание запроса указанного типа.
		/// </summary>
		public void DecrementRequestsCreatedCount(AllianceHelpRequestTypeId typeId)
		{
			var data = GetOrInitUserHelpData();

			var actualDate = AppModel.ServerTime.UtcNow.Date;
			var typeInfo = data.RequestsCountByTypeByDate.Find(i => i.TypeId == typeId);
			if (typeInfo == null) return;

			if (typeInfo.ActualDate != actualDate) return; // do nothing, it was reset on increment attempt

			if (typeInfo.Count > 0)
				typeInfo.Count--;
		}

		#endregion

		#region temporary responses

		/// <summary>
		/// Добавить временный ответ.
		/// </summary>
		public void AddTemporaryResponse(long requestId)
		{
			TemporaryHelpResponses.Add(requestId, new AllianceHelpResponse(requestId));
		}

		/// <summary>
		/// Обработка временных ответов.
		/// </summary>
		public void ProcessTemporaryResponses()
		{
			// Ids are collected first because removing from the collection while enumerating
			// Values would throw.
			var deleted = new List<long>();

			foreach (var response in TemporaryHelpResponses.Values)
			{
				// Each call takes one refresh, so a response that starts with 3 refreshes is
				// dropped on the third call.
				response.RefreshesLeft--;
				if (response.RefreshesLeft <= 0) deleted.Add(response.RequestId);
			}

			foreach (var id in deleted) TemporaryHelpResponses.Remove(id);
		}

		#endregion

		#region timer events
		/// <summary>
		/// Обработчик постройки постройки самим игроком
		/// </summary>
		public void BuildingBoosted(SceneObject building)
		{
			// only buildings has construction info
			if (building.BuildingInfo == null || building.ConstructionInfo.ConstructionFinishTime == null)
				return;

			if (!IsEnabled) return;

			var requests = GetUserRequests();
			if (requests.IsNullOrEmpty()) return;

			foreach (var request in requests)
			{
				if (request.TypeId != AllianceHelpRequestTypeId.Buildings)
					continue;

				if (request.BuildingInfo.BuildingId != building.Id || request.BuildingInfo.BuildingLevel != building.Level)
					continue;

				// Only requests for this building at its current level follow the new finish time;
				// requests for other levels keep their ValidTill.
				request.ValidTill = building.ConstructionInfo.ConstructionFinishTime;
			}
		}

		/// <summary>
		/// Обработчик отмены покупки объекта.
		/// </summary>
		public void ObjectBuyCanceled(long objectId, int level)
		{
			if (!IsEnabled)
				return;

			// если игрок не в альянсе, то он не может делать запросы
			if (User.Alliance.UserAllianceId == null || User.Alliance.UserRankId == AllianceMemberRankId.Invited)
				return;

			// если нет запросов - то и удалять ничего не нужно
			if (UserHelpData == null || UserHelpData.Requests.IsNullOrEmpty()) return;

			// Matches are gathered by PersonalRequestId and removed after the loop, because the
			// list cannot change during foreach.
			var toRemove = new HashSet<long>();

			// поиск требуемого запроса
			foreach (var request in UserHelpData.Requests)
			{
				if (request.TypeId != AllianceHelpRequestTypeId.Buildings)
					continue;

				if (request.BuildingInfo.BuildingId != objectId || request.BuildingInfo.BuildingLevel != level)
					continue;

				toRemove.Add(request.PersonalRequestId);
			}

			// удалить все найденные запросы
			UserHelpData.Requests.RemoveAll(u => toRemove.Contains(u.PersonalRequestId));
		}

		#endregion

		private UserAllianceHelpData GetOrInitUserHelpData()
		{
			// Checked before anything is created, so a disabled feature leaves the data untouched.
			if (!AppModel.Settings.Features.AllianceHelp.Enabled)
				throw new InvalidOperationException("Alliance help disabled");

			// Every list is created here so callers can Add and Find without null checks.
			if (UserAllianceData.AllianceHelpData == null)
				UserAllianceData.AllianceHelpData = new UserAllianceHelpData();
			
			if (UserAllianceData.AllianceHelpData.Requests == null)
				UserAllianceData.AllianceHelpData.Requests = new List<UserAllianceHelpRequest>();

			if (UserAllianceData.AllianceHelpData.LastRequestedBuildingsLevels == null)
				UserAllianceData.AllianceHelpData.LastRequestedBuildingsLevels = new List<AllianceHelpBuildingShortInfo>();

			if (UserAllianceData.AllianceHelpData.RequestsCountByTypeByDate == null)
				UserAllianceData.AllianceHelpData.RequestsCountByTypeByDate = new List<AllianceHelpTypeCountInfo>();

			return UserHelpData;
		}

		#endregion
	}
}
