/*
 * Holds a screw total produced by an external building's bonus, together with construction times.
 * AddBonus clears the start and finish times, then adds the prize's screws and clamps the total to
 * the bonus CountLimit. ResetFactory clears all times and the total.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings.BonusFactories {
	using System;
	using Json;

	public class BonusConstructionInfo {
		[JsonAttribute("s")]
		public DateTime? StartTime;
		[JsonAttribute("f")]
		public DateTime? FinishTime;
		[JsonAttribute("l")]
		public TimeSpan? LeftTime;

		public BonusConstructionInfo(){}
	}

	public class ScrewsBonusFactory {
		[JsonAttribute("s")]
		public Int32 ProducedScrews;
		[JsonAttribute("c")]
		public BonusConstructionInfo ConstructionInfo = new BonusConstructionInfo();

		public ScrewsBonusFactory() {}

		public Boolean IsBonusEmpty() {
			return this.ProducedScrews <= 0;
		}

		/// <summary>
		/// A null limit means the factory is never full.
		/// </summary>
		public Boolean LimitReached(Int32? limit) {
			return limit != null && this.ProducedScrews >= limit;
		}

		public void AddBonus(ExternalBuildingPrizeBonus prizeBonus) {
			this.ConstructionInfo.StartTime = null;
			this.ConstructionInfo.FinishTime = null;
			var factoryLimit = prizeBonus.CountLimit;
			// A full factory ignores the bonus, but its start and finish times have already been
			// cleared.
			if (this.LimitReached(prizeBonus.CountLimit)) {
				return;
			}
			var producedScrews = prizeBonus.Prize.ExternalBuildingScrews;
			if (producedScrews != null) {
				// For example, with 8 produced, a prize of 5 and a limit of 10, the total 13 is
				// clamped to 10. The next AddBonus then sees the limit reached and adds nothing.
				this.ProducedScrews += producedScrews.Value;
				if (factoryLimit != null) {
					if (factoryLimit != null && this.ProducedScrews > factoryLimit) {
						this.ProducedScrews = factoryLimit.Value;
					}
				}
			}
		}

		/// <summary>
		/// Also clears LeftTime, which AddBonus leaves as it is.
		/// </summary>
		public void ResetFactory() {
			this.ConstructionInfo.StartTime = null;
			this.ConstructionInfo.FinishTime = null;
			this.ConstructionInfo.LeftTime = null;
			this.ProducedScrews = 0;
		}
	}
}
