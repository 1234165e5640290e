/*
 * Collects the prizes produced by an external building's bonus, together with construction times.
 * Unlike the screw factory, its limit counts prizes rather than an amount.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings.BonusFactories {
	using System;
	using System.Collections.Generic;

	using Assets.Core.Model.Gameplay.Common;
	using Json;

	public class UserPrizeBonusFactory {
		[JsonAttribute("p")]
		public List<UserPrize> ProducedPrizes = new List<UserPrize>();
		[JsonAttribute("c")]
		public BonusConstructionInfo ConstructionInfo = new BonusConstructionInfo();
	
		public UserPrizeBonusFactory() {}

		public Boolean IsBonusEmpty() {
			return this.ProducedPrizes.Count <= 0;
		}

		/// <summary>
		/// A null limit means no cap. For example, with a limit of 3 and 3 stored prizes, further
		/// bonuses are dropped.
		/// </summary>
		public Boolean LimitReached(Int32? limit) {
			return limit != null && this.ProducedPrizes.Count >= limit;
		}

		/// <summary>
		/// Start and finish times are cleared even when the prize is then dropped because the limit
		/// is reached.
		/// </summary>
		public void AddBonus(ExternalBuildingPrizeBonus prizeBonus) {
			this.ConstructionInfo.StartTime = null;
			this.ConstructionInfo.FinishTime = null;
			if (this.LimitReached(prizeBonus.CountLimit)) {
				return;
			}
			this.ProducedPrizes.Add(prizeBonus.Prize);
		}
	
		/// <summary>
		/// Clears LeftTime as well as the start and finish times, and empties the prize list.
		/// </summary>
		public void ResetFactory() {
			this.ConstructionInfo.StartTime = null;
			this.ConstructionInfo.FinishTime = null;
			this.ConstructionInfo.LeftTime = null;
			this.ProducedPrizes.Clear();
		}
	}
}
