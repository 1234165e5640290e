/*
 * Holds extra worker prices and additional worker caps read from JSON, and derives the maximum
 * worker count and the next worker's price from ExtraWorkerPrices.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using Assets.Core.Model.Gameplay.Common;
	using Json;
	
	public class StaticConstructionData
	{
		[JsonAttribute("p")]
		public Resources[] ExtraWorkerPrices;
		
		[JsonAttribute("a")]
		public int MaxAdditionalWorkersCount;
		
		[JsonAttribute("r")]
		public int MaxAdditionalResearchersCount;
		
		[JsonAttribute("d")]
		public int MaxAdditionalInventoryDestroyersCount;
		
		public StaticConstructionData()
		{
			return;
		}
		
		public int GetMaxWorkersCount()
		{
			// The count is the number of prices plus one: three prices give four.
			return this.ExtraWorkerPrices.Length + 1;
		}
		
		public int GetMaxAdditionalWorkersCount()
		{
			return this.MaxAdditionalWorkersCount;
		}
		
		public Resources GetWorkerNextPrice(int currentWorkersCount)
		{
			// The price is read at count minus one, so with 1 worker it is prices[0]. Counts past
			// the array give null, and a count of zero or less throws.
			return (currentWorkersCount <= this.ExtraWorkerPrices.Length) ? this.ExtraWorkerPrices[currentWorkersCount - 1] : null;
		}
	}
}
