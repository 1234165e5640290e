/*
 * A consumption boost option read from JSON: its type id, percentage, Resources price and period.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Common
{
	public class ResourceConsumptionBonusBoostType
	{
		[JsonAttribute("t")]
		public BoostTypeId BoostTypeId;

		[JsonAttribute("s")]
		public int Percentage;

		[JsonAttribute("r")]
		public Resources Price;

		[JsonAttribute("p")]
		public double Period;
	}


}
