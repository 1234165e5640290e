/*
 * Maps quest data to display choices in the quest list: the group a quest is filed under and that
 * group's localized title, the category icon it shows, the general icon for a scene object type,
 * and the text of its claim button. All methods are static. They read only their arguments and,
 * where a UserReadGuard is passed, the user's quest data, and they store nothing between calls.
 * Each method runs its checks in a fixed order and the first match wins, so moving a test changes
 * the result for a quest that fits more than one case.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
	public static class QuestItemHelper
	{
		/// <summary>
		/// A null type falls back to Building, as does any type that is neither a technology nor a
		/// troop. Technology is tested before troop, so a type flagged as both counts as
		/// Technology.
		/// </summary>
		public static QuestGeneralIconTypes GetGeneralTypeId(SceneObjectType sot)
		{
			if(sot == null)
				return QuestGeneralIconTypes.Building;
			if(sot.IsTechnology)
				return QuestGeneralIconTypes.Technology;
			if(sot.IsTroop)
				return QuestGeneralIconTypes.Troops;
			return QuestGeneralIconTypes.Building;
		}

		/// <summary>
		/// Completed wins over everything, then a set deadline, then the Varia check, and only then
		/// the quest's own category. So a completed quest with a deadline is still filed under
		/// Completed. The state is read first, and quest is touched only when no earlier rule
		/// matched.
		/// </summary>
		public static QuestGroup GetQuestGroup(QuestState state, Quest quest)
		{
			if(state.StateId == QuestStateId.Completed)
				return QuestGroup.Completed;
			if(state.TimeDeadline != null)
				return QuestGroup.TimeDeadline;
			if(QuestWrapperReadOnly.IsVariaCategory(state))
				return QuestGroup.Varia;

			return GetQuestGroupByCategory(quest.CategoryId);
		}

		/// <summary>
		/// Raid, RaidStory and Military all share the Military group. Any category without a case,
		/// such as DynamicMine, falls to Completed.
		/// </summary>
		private static QuestGroup GetQuestGroupByCategory(QuestCategoryId questCategory)
		{
			switch(questCategory)
			{
				case QuestCategoryId.Construction:
					return QuestGroup.Construction;
				case QuestCategoryId.Research:
					return QuestGroup.Research;
				case QuestCategoryId.Raid:
				case QuestCategoryId.RaidStory:
				case QuestCategoryId.Military:
					return QuestGroup.Military;
				case QuestCategoryId.Achievement:
					return QuestGroup.Achievement;
				case QuestCategoryId.Tutorial:
					return QuestGroup.Tutorial;
				case QuestCategoryId.DragonAbilityResearch:
					return QuestGroup.Ability;
				default:
					return QuestGroup.Completed;
			}
		}

		/// <summary>
		/// Turns a group into its heading through the shared Localizer, and a value without a case
		/// yields an empty string. GetQuestGroup never returns Recommended, yet its title is still
		/// served here.
		/// </summary>
		public static string GetQuestGroupTitle(QuestGroup group)
		{
			switch(group)
			{
				case QuestGroup.Recommended:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-recommended");
				case QuestGroup.Completed:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-completed");
				case QuestGroup.TimeDeadline:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-temporary");
				case QuestGroup.Varia:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-varia");
				case QuestGroup.Construction:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-construction");
				case QuestGroup.Research:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-scientific");
				case QuestGroup.Military:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-military");
				case QuestGroup.Achievement:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-achievement");
				case QuestGroup.Tutorial:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-wizard");
				case QuestGroup.Ability:
					return Localizer.Instance.Localize("forms-questsForm-questGroup-ability");
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// A failed quest gets the failed-quest label instead of the claim-reward label. Failure is
		/// decided by the user's quest data, not by the state on its own.
		/// </summary>
		public static string GetClaimRewardButtonText(UserReadGuard user, QuestState questState)
		{
			return Localizer.Instance.Localize(!user.Quests.IsFailed(questState)
				? "forms-questsForm-questItem-claimReward"
				: "forms-questsForm-questItem-failedQuest-buttonText");
		}

		/// <summary>
		/// True when there is no completion list, or when the first completion has none of
		/// building, troops, technology, ability or dynamic mine set. Later completions in the list
		/// are never inspected. A non-null list needs at least one entry, since element zero is
		/// read without a check.
		/// </summary>
		public static bool CheckIfIsAchievement(List<QuestCompletion> questCompletions)
		{
			return questCompletions == null || (questCompletions[0].ByBuilding == null &&
			                                    questCompletions[0].ByTroops == null &&
			                                    questCompletions[0].ByTechnology == null &&
			                                    questCompletions[0].ByAbility == null &&
			                                    questCompletions[0].DynamicMine == null);
		}
		
		/// <summary>
		/// Picks a quest row's icon through an ordered chain: fixed prototype id sets for global
		/// events, then a deadline, then the kind of the first completion together with the
		/// category, then RaidStory, then the user's achievement stats type. Tutorial or Varia is
		/// the fallback. A missing quest or state gives Varia.
		/// </summary>
		public static QuestCategoryIconType GetQuestCategoryIconType(UserReadGuard user, Quest quest, QuestState state)
		{
			if(quest == null || state == null)
				return QuestCategoryIconType.Varia;
			
			// Both bounds are inclusive, so ids 70001 through 70010 all map to GlobalEventMines.
			const int globalEventMinesBeginCode = 70001;
			const int globalEventMinesEndCode = 70010;
			if(quest.PrototypeId >= globalEventMinesBeginCode && quest.PrototypeId <= globalEventMinesEndCode)
				return QuestCategoryIconType.GlobalEventMines;

			const int globalEventRaidLocationsCode1 = 160005;
			const int globalEventRaidLocationsCode2 = 160008;
			if(quest.PrototypeId == globalEventRaidLocationsCode1 || quest.PrototypeId == globalEventRaidLocationsCode2)
				return QuestCategoryIconType.GlobalEventRaidLocations;

			// Robbery covers 160000 to 160003 inclusive plus 160007. Ids 160005 and 160008 were
			// already taken above, so 160004 and 160006 fall through to the later rules.
			const int globalEventRobberyBeginCode = 160000;
			const int globalEventRobberyEndCode = 160003;
			const int globalEventRobberyCode = 160007;
			if((quest.PrototypeId >= globalEventRobberyBeginCode && quest.PrototypeId <= globalEventRobberyEndCode) || quest.PrototypeId == globalEventRobberyCode)
				return QuestCategoryIconType.GlobalEventRobbery;

			// Tested after the event ids, so an event quest with a deadline keeps its event icon.
			if(state.TimeDeadline != null)
				return QuestCategoryIconType.TimeSensative;

			if(state.Completions != null)
			{
				// Only the first completion decides the icon, and a non-null list is read as if it
				// holds at least one entry.
				QuestCompletion primaryCompletion = state.Completions[0];

				// Order matters: a quest whose first completion is a technology but whose category
				// is Construction still shows Scientific, because this test runs first.
				if(primaryCompletion.ByDrawingOrTechnology != null ||
				   primaryCompletion.ByTechnology != null ||
				   quest.CategoryId == QuestCategoryId.Research)
				{
					return QuestCategoryIconType.Scientific;
				}

				if(primaryCompletion.ByBuilding != null ||
				   quest.CategoryId == QuestCategoryId.Construction)
				{
					return QuestCategoryIconType.Construction;
				}

				if(primaryCompletion.ByAbility != null ||
				   quest.CategoryId == QuestCategoryId.DragonAbilityResearch)
				{
					return QuestCategoryIconType.Ability;
				}

				if(primaryCompletion.ByBattle != null)
					return QuestCategoryIconType.War;

				if(quest.CategoryId == QuestCategoryId.Raid || primaryCompletion.RaidLocation != null)
					return QuestCategoryIconType.Locations;

				// Opening a battle report counts as a Units quest, the same as a troop completion.
				if(primaryCompletion.ByTroops != null || (primaryCompletion.ByClient != null && primaryCompletion.ByClient.Code == QuestCompletionByClientCode.OpenBattleReport))
					return QuestCategoryIconType.Units;

				// FightOff is shown only when a dynamic mine completion exists with that action. A
				// DynamicMine-category quest without such a completion shows the capture icon.
				if(quest.CategoryId == QuestCategoryId.DynamicMine || primaryCompletion.DynamicMine != null)
				{
					return primaryCompletion.DynamicMine != null && primaryCompletion.DynamicMine.ActionType == DynamicMineQuestActionType.FightOff
						? QuestCategoryIconType.DynamicMineFightOff
						: QuestCategoryIconType.DynamicMineCapture;
				}
			}

			if(quest.CategoryId == QuestCategoryId.RaidStory)
				return QuestCategoryIconType.RaidStory;

			// Reached when no completion rule matched or the state has no completions. The stats
			// type comes from the user's quest data and may be null.
			StatsTypeId? statsTypeId = user.Quests.GetAchievementType(state);
			if(statsTypeId == null)
			{
				return quest.CategoryId == QuestCategoryId.Tutorial
					? QuestCategoryIconType.Tutorial
					: QuestCategoryIconType.Varia;
			}

			// Training stats map to Units, and defence, intelligence and attack stats map to War.
			// Any other stats type falls back exactly like the null case.
			switch(statsTypeId.Value)
			{
				case StatsTypeId.InfantryTroopsTraining:
				case StatsTypeId.ArmouredTroopsTraining:
				case StatsTypeId.ArtilleryTroopsTraining:
				case StatsTypeId.AerospaceTroopsTraining:
				case StatsTypeId.AttackingTroopsTraining:
				case StatsTypeId.DefensiveTroopsTraining:
					return QuestCategoryIconType.Units;
				case StatsTypeId.DefensiveBuildings:
				case StatsTypeId.SuccessfulIntelligence:
				case StatsTypeId.SuccessfulAttack:
					return QuestCategoryIconType.War;
				default:
					return quest.CategoryId == QuestCategoryId.Tutorial
						? QuestCategoryIconType.Tutorial
						: QuestCategoryIconType.Varia;
			}
		}

		public enum QuestGeneralIconTypes
		{
			Building,
			Technology,
			Troops,
			Achievement,
			DragonAbility,
			DynamicMine
		}
		
		public enum QuestCategoryIconType
		{
			Tutorial,
			TimeSensative,
			RaidStory,
			Locations,
			Units,
			War,
			Construction,
			Scientific,
			GlobalEventRobbery,
			GlobalEventMines,
			GlobalEventRaidLocations,
			Varia,
			Ability,
			DynamicMineCapture,
			DynamicMineFightOff
		}
		
		public enum QuestGroup
		{
			Completed,
			Recommended,
			TimeDeadline,
			Construction,
			Research,
			Military,
			Achievement,
			Tutorial,
			Varia,
			Ability
		}
	} 
}
