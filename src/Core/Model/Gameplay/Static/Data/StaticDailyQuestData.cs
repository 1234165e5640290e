/*
 * Holds daily quest settings read from JSON: the refresh count and delay, the closed-quest cap,
 * quest types and descriptions, refresh limits by kind, and quest count bonuses by VIP level.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
	using System.Collections.Generic;
	using Assets.Core.Model.Common.Localization;
	using Assets.Core.Model.Gameplay.Quests.Data;
	using Json;
	
	public class StaticDailyQuestData
	{
		[JsonAttribute("r")]
		public int RefreshesNumberPerDay;
		
		[JsonAttribute("d")]
		public double RefreshDelayHours;
		
		[JsonAttribute("m")]
		public int MaximumClosedQuests;
		
		[JsonAttribute("t")]
		public List<DailyQuestType> DailyQuestTypes;
		
		[JsonAttribute("q")]
		public List<DailyQuestDescription> QuestDescriptions;
		
		/// <summary>
		/// Keys are plain int kind values, not DailyQuestKind.
		/// </summary>
		[JsonAttribute("rl")]
		public Dictionary<int, int> RefreshLimitByKind;
		
		[JsonAttribute("cl")]
		public Dictionary<int, int[]> QuestCountBonusByVipLevel;
		
		public StaticDailyQuestData()
		{
			return;
		}
	}
}
