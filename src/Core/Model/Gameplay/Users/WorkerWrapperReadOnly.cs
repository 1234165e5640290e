/*
 * Supplies construction-specific answers to the shared worker base. The regular worker count comes
 * from the user's construction data, additional workers are a list of expiry times, prices and
 * limits come from static data, and a rule decides which buildings need a worker. The constructor
 * sizes the Workers array once, so later changes to the static limits do not resize it.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using ConstructionData = Assets.Core.Model.Gameplay.Users.Data.ConstructionData;
using Resources = Assets.Core.Model.Gameplay.Common.Resources;

namespace Assets.Core.Model.Gameplay.Users
{
	public abstract class WorkerWrapperReadOnly : BaseWorkerWrapper
	{
		protected readonly ConstructionData ConstructionData;

		protected WorkerWrapperReadOnly(User user, UserWrapper userWrapper) : base(userWrapper)
		{
			ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
			// The slot count is the regular maximum plus the additional maximum: for example, 3 +
			// 2 gives 5 slots, each pre-filled with a Disabled WorkerInfo.
			int count = StaticData.Current.ConstructionData.GetMaxWorkersCount()
										+ StaticData.Current.ConstructionData.GetMaxAdditionalWorkersCount();
			Workers = new WorkerInfo[count];
			for (int i = 0; i < count; i++)
			{
				Workers[i] = new WorkerInfo();
			}
		}

		public bool MaxWorkersCountReached()
		{
			return ConstructionData.ConstructionWorkersCount >= StaticData.Current.ConstructionData.GetMaxWorkersCount();
		}

		public bool MaxAdditionalWorkersCountReached()
		{
			var staticConstructionData = StaticData.Current.ConstructionData;
			var additionalWorkersCount = GetAdditionalWorkersCount();
			bool condition;
			// With separated workers, additional workers have their own cap. Otherwise regular and
			// additional workers share the regular cap: for example, with a cap of 5, 3 regular
			// and 2 additional workers reports the limit as reached.
			if (AppModel.Settings.Features.Shop.SeparatedConstructionWorkers)
			{
				condition = additionalWorkersCount >= staticConstructionData.GetMaxAdditionalWorkersCount();
			}
			else
			{
				condition = ConstructionData.ConstructionWorkersCount + additionalWorkersCount
										>= staticConstructionData.GetMaxWorkersCount();
			}
			return condition;
		}

		private int GetAdditionalWorkersCount()
		{
			var additional = GetAdditional();
			int count = additional.Count;
			return count;
		}

		public override int GetRegular()
		{
			return ConstructionData.ConstructionWorkersCount;
		}

		public override List<DateTime> GetAdditional()
		{
			// A missing list reads as empty, and the new list is not stored back into the
			// construction data.
			return ConstructionData.AdditionalWorkersExpireDateTimes ?? new List<DateTime>();
		}

		protected override SceneObject[] InProgress()
		{
			return User.Sector.GetBuildingInConstructionProgress(true);
		}

		protected override Resources GetPrice()
		{
			// The price is keyed by the current regular worker count, the same as in
			// GetWorkerNextPrice.
			return StaticData.Current.ConstructionData.GetWorkerNextPrice(GetRegular());
		}

		protected override bool IsNeedWorker(SceneObject so)
		{
			return IsBuildingNeedWorker(so);
		}

		public static bool IsBuildingNeedWorker(SceneObject so)
		{
			// True only for functional buildings that are not roadblocks and whose Broken value is
			// not true.
			bool inverseValue = true;
			return so.Type.BuildingInfo.IsFunctional && so.TypeId != SceneObjectTypeId.Roadblock
				&& so.BuildingInfo.Broken != inverseValue;
		}

		protected override bool TimeValidationEnabled()
		{
			return AppModel.Settings.Features.Shop.ConstructionWorkerTimeValidationEnabled;
		}

		public override Resources GetWorkerNextPrice()
		{
			return StaticData.Current.ConstructionData.GetWorkerNextPrice(ConstructionData.ConstructionWorkersCount);
		}

		public override List<int> AdditionalWorkerIds
		{
			get { return StaticData.Current.BlackMarketData.AdditionalBuildWorkersIds; }
		}
	}
}
