/*
 * Applies a finished construction, upgrade, repair or deploy to one building. A repair or deploy
 * clears its flag and sends its own notification instead of raising the level. In every case the
 * construction times are cleared, a change is queued, a paused construction may start, the bonus
 * factory is updated and quest completion is checked.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots.Normalization
{
	using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings.BonusFactories;
	using Assets.Core.Model.Gameplay.Normalization;
	using Assets.Core.Model.Gameplay.Quests;
	using Assets.Core.Model.Gameplay.Quests.Completions;
	using Assets.Core.Model.Gameplay.Users;
	using System;
	
	/// <summary>
	/// Event fired when external building finishes construction/upgrade or gets repaired.
	/// </summary>
	public class NEventExternalBuildingFinished : NEvent
	{
		private readonly ExternalBuilding _building;
		
		#region Constructor
		
		public NEventExternalBuildingFinished(ExternalBuilding building, DateTime finishTime) : base(finishTime)
		{
			_building = building;
		}
		
		#endregion

		#region NEvent implementation
		
		protected override void PostProcess(UserEditGuard user, DateTime fromTime)
		{
			// raise level
			int oldLevel = _building.ConstructionInfo.Level;
			// Repairs and deploys finish without raising the level.
			if (!_building.IsBroken &&
				!_building.IsDeploying)
			{
				_building.ConstructionInfo.Level++;
			}

			// building already exists - repair/deploy
			bool newBuilding = true;
			if (_building.IsBroken)
			{
				_building.IsBroken = false;
				user.Notifications.ExternalBuildingRepaired(_building);
				newBuilding = false;
			}
			if (_building.IsDeploying)
			{
				_building.IsDeploying = false;
				user.Notifications.ExternalBuildingDeployed(_building);
				newBuilding = false;
			}

			// update building
			_building.ConstructionInfo.ConstructionStartTime = null;
			_building.ConstructionInfo.ConstructionFinishTime = null;
			
			// update server
			user.ExternalBuildings.OnChanged.Enqueue();

			// start paused construction if any
			user.ExternalBuildings.TryStartPausedConstruction();

			// update bonuses
			user.ExternalBuildings.UpdateBonuses(_building);

			// execute quests
			QuestCompletionByExternalBuilding.TryComplete(user, (int)_building.TypeId, _building.ConstructionInfo.Level);

			// notification
			if (newBuilding)
			{
				// The flag is true when the building had a level before this run, meaning an
				// upgrade rather than a first build.
				user.Notifications.BuildingCompleted(_building, oldLevel != 0);
			}
		}

		#endregion
	}
}
