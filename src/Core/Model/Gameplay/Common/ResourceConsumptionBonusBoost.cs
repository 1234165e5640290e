/*
 * A timed boost to resource consumption, read from JSON: the boost type, a percentage and the time
 * it lasts until. Clone copies it.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Common
{
	public class ResourceConsumptionBonusBoost
	{
		[JsonAttribute("t")]
		public BoostTypeId TypeId;

		[JsonAttribute("p")]
		public int BoostPercentage;

		[JsonAttribute("d")]
		public DateTime Until;


		/// <summary>
		/// Copies the three fields into a new instance, so changing the copy's fields leaves the
		/// original as it was.
		/// </summary>
		public ResourceConsumptionBonusBoost Clone()
		{
			return new ResourceConsumptionBonusBoost
			{
				BoostPercentage = BoostPercentage,
				TypeId = TypeId,
				Until = Until
			};
		}

	}
}
