/*
 * Describes one daily quest type as read from JSON: a numeric id, a plain name, a localized name
 * and an icon URL string.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using Assets.Core.Model.Common.Localization;
	using Json;
	
	public class DailyQuestType
	{
		[JsonAttribute("i")]
		public int Id;
		
		[JsonAttribute("n")]
		public string Name;
		
		[JsonAttribute("l")]
		public LocalizedText NameLocalized;
		
		[JsonAttribute("u")]
		public string IconUrl;
		
		public DailyQuestType()
		{
			return;
		}
	}
}
