/*
 * Gives the prize for one finished production run of a building, based on its current level. It
 * then lets UpdateBonusFactory decide from the building's state whether another run starts, and
 * queues a change.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots.Normalization
{
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Assets.Core.Model.Gameplay.Normalization;
	using Assets.Core.Model.Gameplay.Users;
	using System;
	
	/// <summary>
	/// Event fired when external building finishes prize production.
	/// </summary>
	public class NEventExternalBuildingPrizeFinished : NEvent
	{
		private readonly ExternalBuilding _building;

		#region Constructor
		
		public NEventExternalBuildingPrizeFinished(ExternalBuilding building, DateTime finishTime) : base(finishTime)
		{
			_building = building;
		}
		
		#endregion

		#region NEvent implementation
		
		protected override void PostProcess(UserEditGuard user, DateTime fromTime)
		{
			// give reward
			int level = _building.ConstructionInfo.Level;
			// The normalizer only yields buildings with Level > 0, so level - 1 is a valid index.
			user.ExternalBuildings.ProduceBonus(_building, _building.Type.LevelInfos[level - 1].PrizeBonus);

			// update bonuses
			user.ExternalBuildings.UpdateBonusFactory(_building);

			// update server
			user.ExternalBuildings.OnChanged.Enqueue();
		}

		#endregion
	}
}
