/*
 * Holds cyborg limits read from JSON: a daily creation cap, a daily cap for creating cyborgs for
 * other users, and a total cap.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using Json;
	
	public class StaticCyborgData
	{
		[JsonAttribute("c")]
		public int CyborgsCreatedDailyLimit;
		
		[JsonAttribute("f")]
		public int CyborgsCreatedForOtherUsersDailyLimit;
		
		[JsonAttribute("l")]
		public int CyborgsLimit;
		
		public StaticCyborgData()
		{
			return;
		}
	}
}
