/*
 * Creates a help request tied to a building that is under construction. Validate looks up the
 * building and the player's consulate and caches both in fields. BuildRequest later reads those
 * fields, so Validate must run first on the same instance. PreEdit builds the request, records the
 * requested building level, adds the request and marks the help block changed. Undo uses the
 * remembered fields to reverse each of those steps.
 */
using System;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
	/// <summary>
	/// Команда добавления запроса по улучшениям зданий альянса.
	/// </summary>
	public class AddBuildingRequestAllianceHelpCmd : BaseAddRequestAllianceHelpCmd
	{
		#region private fields

		/// <summary>
		/// Set by Validate and read by BuildRequest for the level, type and finish time.
		/// </summary>
		private SceneObject _building;
		/// <summary>
		/// Set by Validate; its level is copied into the request's ConsulateLevel.
		/// </summary>
		private SceneObject _consulate;

		/// <summary>
		/// The request built in PreEdit; Undo removes this same instance.
		/// </summary>
		private UserAllianceHelpRequest _request;
		/// <summary>
		/// Clone of an existing last-requested entry taken before its level is overwritten; stays
		/// null when a new entry was added.
		/// </summary>
		private AllianceHelpBuildingShortInfo _prev;
		/// <summary>
		/// New last-requested entry added by PreEdit; stays null when an existing entry was
		/// overwritten instead.
		/// </summary>
		private AllianceHelpBuildingShortInfo _added;

		#endregion

		#region .ctor

		public AddBuildingRequestAllianceHelpCmd(UserRef<SceneObject> soRef, bool important, string description)
			: base(BuildInput(soRef, important, description))
		{
		}

		public AddBuildingRequestAllianceHelpCmd(long buildingId, bool important, string description)
			: base(BuildInput(buildingId, important, description))
		{
		}

		#endregion

		#region private methods

		private static Input BuildInput(UserRef<SceneObject> soRef, bool important, string description)
		{
			// A null reference has no building to resolve, so it is rejected before any user read.
			if (soRef.IsNull)
				throw new ArgumentNullException("soRef");

			// Only the building id is kept, so the guard can be released as soon as the reference
			// is resolved.
			using (var rGuard = AppModel.ReadUserOrUseCurrent())
				return BuildInput(soRef.Get(rGuard).Id, important, description);
		}

		private static Input BuildInput(long buildingId, bool important, string description)
		{
			return new Input
			{
				TypeId = AllianceHelpRequestTypeId.Buildings,
				Important = important,
				Description = description,
				BuildingId = buildingId,
			};
		}

		/// <summary>
		/// The last check compares against the last requested level. If level 5 was already
		/// requested and the building is still at 5, it throws. Once the building is at level 6, it
		/// passes.
		/// </summary>
		protected override void Validate(UserReadGuard user, Input input)
		{
			base.Validate(user, input);

			// проверка, что постройка есть
			_building = user.Sector.GetBuilding(input.BuildingId.Value);
			if (_building == null)
				throw new ClientLogicException(ErrorCode.AllianceHelp_BuildingIsNotFound, "Building is not found");

			// проверка, что постройка строится
			if (_building.ConstructionInfo.ConstructionStartTime == null ||
				_building.ConstructionInfo.ConstructionFinishTime == null)
				throw new ClientLogicException(ErrorCode.AllianceHelp_BuildingIsNotUnderConstruction, "Building is not under construction");

			// проверка что у игрока есть консулат
			_consulate = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdConsulate);
			// A consulate that exists but is at level 0 counts as missing.
			if (_consulate == null || _consulate.Level == 0)
				throw new ClientLogicException(ErrorCode.AllianceHelp_ConsulateIsRequiredToCreateRequest, "It's impossible to add request without a consulate");

			// проверка, что не существует запроса с таким же уровнем построек
			var requested = user.Alliance.Help.FindRequestedBuilding(input.BuildingId.Value);

			// проверка, что мы не запрашиваем постройку того же уровня
			if (requested != null && requested.Level == _building.Level)
				throw new ClientLogicException(ErrorCode.AllianceHelp_CanNotCreateRequestForTheSameBuildingLevelAgain,
					"Can not create request for the same building level again");
		}

		/// <summary>
		/// The expiry is the construction finish time, which Validate already ensured is not null.
		/// </summary>
		protected override UserAllianceHelpRequest BuildRequest(UserEditGuard user, Input input)
		{
			var request = base.BuildRequest(user, input);

			// задать ValidTill
			request.ValidTill = _building.ConstructionInfo.ConstructionFinishTime.Value;

			// задать BuildingInfo
			request.BuildingInfo = new AllianceHelpObjBuildingInfo
			{
				BuildingId = input.BuildingId.Value, 
				BuildingLevel = _building.Level,
				BuildingTypeId = _building.TypeId,
				ConsulateLevel = _consulate.Level,
			};
			return request;
		}

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			_request = BuildRequest(user, input);

			// ищем, был ли добавлен запрос на данную постройку
			var requested = user.Alliance.Help.FindRequestedBuilding(input.BuildingId.Value);

			// There is at most one last-requested entry per building. A building seen for the
			// first time gets a new entry; otherwise the existing entry's level is moved up to the
			// new one.
			if (requested == null)
				user.Alliance.Help.AddRequestedBuilding(_added = new AllianceHelpBuildingShortInfo(
					_request.BuildingInfo.BuildingId,
					_request.BuildingInfo.BuildingLevel));
			else
			{
				// The clone keeps the old level, because the next line changes the shared entry in
				// place.
				_prev = requested.Clone();
				requested.Level = _request.BuildingInfo.BuildingLevel;
			}

			// добавляем запрос
			user.Alliance.Help.AddUserRequest(_request);

			// помечаем блок изменившимся
			user.Alliance.Help.OnChanged.Enqueue();
		}

		/// <summary>
		/// Reverses PreEdit. A newly added entry is removed. An overwritten entry is removed and
		/// its clone re-added, which restores the old level at the end of the list.
		/// UndoAddUserRequest then lowers the next personal id and drops the request.
		/// </summary>
		protected override bool Undo(UserEditGuard user, Input input)
		{
			if (_added != null)
				user.Alliance.Help.RemoveRequestedBuilding(_added.BuildingId);

			if (_prev != null)
			{
				user.Alliance.Help.RemoveRequestedBuilding(_prev.BuildingId);
				user.Alliance.Help.AddRequestedBuilding(_prev);
			}

			user.Alliance.Help.UndoAddUserRequest(_request);

			user.Alliance.Help.OnChanged.Enqueue();

			return false;
		}


		#endregion
	}
}
