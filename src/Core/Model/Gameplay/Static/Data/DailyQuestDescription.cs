/*
 * Holds one daily quest's static description as read from JSON under short keys: its quest id, a
 * numeric quest type id, a localized name, a kind and a rareness.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using Assets.Core.Model.Common.Localization;
	using Assets.Core.Model.Gameplay.Quests.Data;
	using Json;
	
	public class DailyQuestDescription
	{
		[JsonAttribute("i")]
		public int QuestId;
		
		[JsonAttribute("t")]
		public int DailyQuestTypeId;
		
		[JsonAttribute("n")]
		public LocalizedText Name;
		
		[JsonAttribute("k")]
		public DailyQuestKind Kind;
		
		[JsonAttribute("r")]
		public DailyQuestRareness Rareness;
		
		public DailyQuestDescription()
		{
			return;
		}
	}
}
