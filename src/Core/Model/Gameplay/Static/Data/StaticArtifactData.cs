/*
 * Holds static artifact settings read from JSON. These are active artifact counts, permanent and
 * temporary storage sizes, the temporary storage lifetime in days, and gold-money prices for
 * storage and active slots together with per-slot friend-count arrays.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using Json;
	
	public class StaticArtifactData
	{
		[JsonAttribute("n")]
		public int ActiveArtifactsNumberByKind;
		
		[JsonAttribute("t")]
		public int MaxTemporaryStorageSize;
		
		[JsonAttribute("s")]
		public int MaxStorageSize;
		
		[JsonAttribute("ts")]
		public double TemporaryStorageLiveDays;
		
		[JsonAttribute("a")]
		public int MaxActiveArtifactsNumber;
		
		[JsonAttribute("p")]
		public int StorageSlotGoldMoneyPrice;
		
		[JsonAttribute("x")]
		public int[] FriendsNumberPerStorageSlot;
		
		[JsonAttribute("y")]
		public int ActiveSlotGoldMoneyPrice;
		
		[JsonAttribute("z")]
		public int[] FriendsNumberPerActiveSlot;
		
		public StaticArtifactData()
		{
			return;
		}
	}
}
