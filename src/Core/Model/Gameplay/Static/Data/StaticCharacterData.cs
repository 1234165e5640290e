/*
 * Holds character infos read from JSON; Get returns the first one with a matching id, or null when
 * none matches or the list is null.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using System.Collections.Generic;
	using System.Linq;
	using Json;
	
	public class StaticCharacterData
	{
		[JsonAttribute("c")]
		public List<CharacterInfo> Characters;
		
		public StaticCharacterData()
		{
			return;
		}
		
		public CharacterInfo Get(int id)
		{
			return (this.Characters != null) ? this.Characters.FirstOrDefault(x => x.Id == id) : null;
		}
	}
}
