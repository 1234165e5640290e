/*
 * Researcher variant of the worker wrapper. It sizes the worker slots from the regular count plus
 * the static maximum of additional researchers, and supplies the regular count, the expiry times
 * of additional researchers, the technologies in progress, and the price of the next additional
 * researcher. ResearcherWrapper adds refreshing: both its constructor and UpdateOnFullUserRefresh
 * run the base Update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;

namespace Assets.Core.Model.Gameplay.Users
{
	public abstract class ResearcherWrapperReadOnly : BaseWorkerWrapper
	{
		protected readonly Data.ConstructionData ConstructionData;

		protected ResearcherWrapperReadOnly([NotNull] User user, [NotNull] UserWrapper userWrapper) : base(userWrapper)
		{
			ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
			// One slot per regular researcher plus the static maximum of additional researchers. For
			// example, 2 regular + 3 gives 5 slots. The array does not grow afterwards.
			var workersCount = ConstructionData.RegularResearchersCount + StaticData.Current.ConstructionData.MaxAdditionalResearchersCount;
			Workers = new WorkerInfo[workersCount];
			for (var i = 0; i < workersCount; i++)
			{
				Workers[i] = new WorkerInfo();
			}
		}

		/// <summary>
		/// Compares the number of expiry entries with the static maximum; for example, 3 entries
		/// against a maximum of 3 gives true.
		/// </summary>
		public bool MaxAdditionalResearchersCountReached()
		{
			var staticData = StaticData.Current.ConstructionData;
			var additionalResearchersCount = GetAdditionalResearchersCount();
			return additionalResearchersCount >= staticData.MaxAdditionalResearchersCount;
		}

		private int GetAdditionalResearchersCount()
		{
			var additional = GetAdditional();
			return additional.Count;
		}

		public override int GetRegular()
		{
			return ConstructionData.RegularResearchersCount;
		}

		public override List<DateTime> GetAdditional()
		{
			// A null list yields a new empty list on each call, so callers can count it without a
			// null check.
			return ConstructionData.AdditionalResearchersExpireDateTimes ?? new List<DateTime>();
		}

		protected override SceneObject[] InProgress()
		{
			return User.Technologies.TechnologiesInProgress.ToArray();
		}

		protected override bool TimeValidationEnabled()
		{
			return AppModel.Settings.Features.Shop.ResearcherTimeValidationEnabled;
		}

		public override List<int> AdditionalWorkerIds => StaticData.Current.BlackMarketData.AdditionalReserchWorkersIds;

		public override Resources GetWorkerNextPrice()
		{
			// Prices only the first configured id; an empty id list passes 0.
			return User.Shop.GetBlackMarketItemPrice(AdditionalWorkerIds.FirstOrDefault());
		}
	}

	public class ResearcherWrapper : ResearcherWrapperReadOnly
	{
		public ResearcherWrapper([NotNull] User user, [NotNull] UserWrapper userWrapper) : base(user, userWrapper)
		{
			UpdateImpl();
		}

		public void UpdateOnFullUserRefresh()
		{
			UpdateImpl();
		}

		public void UpdateImpl()
		{
			Update();
		}
	}
}
