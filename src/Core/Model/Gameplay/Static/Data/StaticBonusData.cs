/*
 * Holds the list of bonus types read from JSON under key t.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using System.Collections.Generic;
	using Json;
	
	public class StaticBonusData
	{
		[JsonAttribute("t")]
		public List<BonusType> BonusTypes;
		
		public StaticBonusData()
		{
			return;
		}
	}
}
