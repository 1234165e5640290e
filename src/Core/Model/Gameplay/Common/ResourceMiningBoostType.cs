/*
 * A mining boost option read from JSON: type id, percentage, a Resources price and a period.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Common
{
	public class ResourceMiningBoostType
	{
		[JsonAttribute("t")]
		public BoostTypeId BoostTypeId;

		[JsonAttribute("s")]
		public int Percentage;

		[JsonAttribute("r")]
		public Resources Price;

		[JsonAttribute("p")]
		public double Period;


		/// <summary>
		/// Matches on type and percentage only, so options that differ only in Price or Period
		/// count as equal. This is an overload and does not override Equals(object).
		/// </summary>
		public bool Equals(ResourceMiningBoostType other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return other.BoostTypeId==BoostTypeId && other.Percentage==Percentage;
		}
	}
}
