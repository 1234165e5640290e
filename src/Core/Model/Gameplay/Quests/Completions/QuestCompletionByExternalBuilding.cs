/*
 * Quest completion condition that counts the user's slotted external buildings at or above a
 * required level, optionally of one type. TryComplete receives the type and level of a building
 * and checks each quest completion against the current building list.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Common.Collections;
using System.Linq;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions
{
	public class QuestCompletionByExternalBuilding
	{
		[JsonAttribute("i")]
		public int TypeId;
		
		[JsonAttribute("l")]
		public int Level;
		
		[JsonAttribute("r")]
		public int CountRequired;

		public static void TryComplete(UserEditGuard user, int typeId, int level)
		{
			user.Quests.TryCompleteQuestCompletions(completion =>
			{
				QuestCompletionByExternalBuilding byExternalBuilding = completion.ByExternalBuilding;
				// A negative TypeId matches any type, and a requirement above the reported level
				// is rejected before any counting.
				if (byExternalBuilding == null
					|| (byExternalBuilding.TypeId >= 0 && byExternalBuilding.TypeId != typeId)
					|| byExternalBuilding.Level > level)
				{
					return false;
				}

				List<ExternalBuilding> buildings = user.ExternalBuildings.GetAllBuildings();

				if (buildings.IsNullOrEmpty())
				{
					return false;
				}

				var buildingsByLevel = buildings
					.Where(x => x.SlotId.HasValue && x.ConstructionInfo.Level >= byExternalBuilding.Level);

				// Example: TypeId -1, Level 2, CountRequired 3 is met once three slotted buildings
				// of any type reach level 2 or more.
				if (byExternalBuilding.TypeId < 0)
				{
					return buildingsByLevel.Count() >= byExternalBuilding.CountRequired;
				}

				var buildingsByType = buildingsByLevel.Where(x => (int) x.TypeId == byExternalBuilding.TypeId);
				return buildingsByType.Count() >= byExternalBuilding.CountRequired;
			});
		}
	}
}
