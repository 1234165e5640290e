/*
 * Static helpers that turn quest prototype and state data into display values for quest views:
 * titles, step text, icon ids, required scene object types, dynamic-mine bonuses and daily quest
 * limits. Titles are built in two stages: GetQuestTitleParameters inspects the first completion of
 * a quest state and picks up to three format arguments, then GetQuestTitle feeds them into the
 * quest name or text used as a format string. Most completion-based methods read only
 * Completions[0]. One static field holds a locked daily quest kind that the lock, unlock and check
 * methods share across all callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using static Assets.Core.Model.AppModel;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo {
	public static class QuestsHelper {

		/// <summary>
		/// GetQuestCounterType maps zero to NoCompleted and every other value, negatives included,
		/// to Completed.
		/// </summary>
		public enum QuestsCounterType {
			NoCompleted = 0,
			Completed = 1
		}

		/// <summary>
		/// Format string plus up to three positional arguments; unset arguments stay null, which
		/// string.Format renders as empty text.
		/// </summary>
		private struct QuestNameParameters {
			public string BaseNameString;
			public string FirstParameter;
			public string SecondParameter;
			public string ThirdParameter;
		}

		/// <summary>
		/// Only one kind can be locked at a time; locking another kind replaces the previous one.
		/// </summary>
		private static DailyQuestKind? _lockeddailyType = null;

		public static readonly List<int> NewWizardPrototypeIds = new List<int> {
			200101,
			200102,
			200103,
			200105,
			200106,
			200112,
			200123,
			200107,
			200108,
			200109,
			200113,
			200114,
			200124,
			200121
		};

		public static bool CheckOpenedIntroQuests(UserReadGuard user) {
			return user.Quests.OpenedStates.Any(q => q.PrototypeId == 200101 || q.PrototypeId == 200102);
		}

		public static bool CheckOpenedFluentQuestQuests(UserReadGuard user) {
			// Returns true when any completed fluent quest id lies outside the three excluded ids;
			// an empty collection yields false.
			return user.Quests.CompletedFluentQuests.Any(q => q != 101 && q != 102 && q != -200001);
		}

		public static string GetQuestDeadlineTitle(bool isFinished) {
			return isFinished
				? Localizer.Instance.Localize("forms-questsForm-questItem-failedTemporaryQuest-buttonText-deadLineTimeOut")
				: Localizer.Instance.Localize("forms-questsForm-questGroup-tempQuest-leftTimeToDeadline");
		}

		/// <summary>
		/// Null or empty steps are skipped, and a newline follows every kept step whose index is
		/// not the last. Because the check uses the index, steps ["a", "b", ""] give "a" + newline
		/// + "b" + newline, with a trailing newline.
		/// </summary>
		private static string GetQuestSteps(Quest quest, bool addNewLine) {
			string questSteps = string.Empty;

			if (quest.TextSteps == null || quest.TextSteps.Length == 0) {
				return questSteps;
			}

			int lastLineNumber = quest.TextSteps.Length;
			for (int i = 0; i < lastLineNumber; i++) {
				LocalizedText q = quest.TextSteps[i];
				if (string.IsNullOrEmpty(q)) {
					continue;
				}
				questSteps += addNewLine && i < lastLineNumber - 1 ? q + Environment.NewLine : q;
			}

			return questSteps;
		}

		/// <summary>
		/// Returns null when the quest has no dynamic-mine completion or when no bonus table is
		/// loaded.
		/// </summary>
		public static UserPrize GetDynamicMineQuestBonuses(UserReadGuard user, QuestState questState) {
			var questCompletion = user.Quests.GetCompletionByDynamicMine(questState);
			if (questCompletion == null) {
				return null;
			}

			if (StaticData.Current.QuestData.DynamicMinesQuestBonus == null) {
				return null;
			}

			Dictionary<int, UserPrize> bonusesByMines = StaticData.Current.QuestData.DynamicMinesQuestBonus[questState.PrototypeId];
			// Last picks the final entry, in enumeration order, whose key is at or below the
			// completion level. With keys enumerated as 1, 5, 10 and level 7 it returns the prize
			// for 5. It throws if no key matches.
			return bonusesByMines?.Last(kvp => questCompletion.Level >= kvp.Key).Value;
		}

		/// <summary>
		/// Precedence is building, then technology, then troops. The troop type id is cast to int
		/// and looked up as a scene object type id.
		/// </summary>
		public static SceneObjectType GetRequiredSot(UserReadGuard user, QuestState questState) {
			var completionByBuilding = user.Quests.GetCompletionByBuilding(questState);
			var completionByTechnology = user.Quests.GetCompletionByTechnology(questState);
			var completionByTroops = user.Quests.GetCompletionByTroops(questState);

			if (completionByBuilding != null) {
				return StaticData.GetObjectType(completionByBuilding.SotId);
			}
			if (completionByTechnology != null) {
				return StaticData.GetObjectType(completionByTechnology.SotId);
			}
			if (completionByTroops != null) {
				return StaticData.GetObjectType((int)completionByTroops.TroopsTypeId);
			}
			return null;
		}

		public static QuestsCounterType GetQuestCounterType(int completedAmount) {
			return completedAmount == 0 ? QuestsCounterType.NoCompleted : QuestsCounterType.Completed;
		}

		/// <summary>
		/// A null quest gives an empty string; otherwise steps are joined with newlines.
		/// </summary>
		public static string GetQuestSteps(Quest quest) {
			if (quest == null) {
				return string.Empty;
			}
			return GetQuestSteps(quest, addNewLine: true);
		}

		/// <summary>
		/// Falls back to the prototype id unless the first completion has a stats part, whose stats
		/// type id then serves as the texture id.
		/// </summary>
		public static int GetAchievementQuestTexture(QuestState questState) {
			if (questState.Completions == null || questState.Completions.Count == 0 || questState.Completions[0].ByStats == null) {
				return questState.PrototypeId;
			}

			var questsForAchievementType = questState.Completions[0].ByStats;
			return (int)questsForAchievementType.StatsTypeId;
		}

		/// <summary>
		/// Checks run in order and most matching branches return at once. The ability and
		/// dynamic-mine branches do not return, so a later branch, such as the robbery one, can
		/// overwrite their parameters.
		/// </summary>
		private static QuestNameParameters GetQuestTitleParameters(Quest quest, QuestState questState, SceneObjectType requiredType, bool useText = false) {
			var questName = !useText ? quest.Name : quest.Text;
			var result = new QuestNameParameters {
				BaseNameString = questName
			};

			if (questState.Completions == null || questState.Completions.Count == 0) {
				return result;
			}

			QuestCompletion questCompletion = questState.Completions[0];

			QuestCompletionByBuilding questByBuilding = questCompletion.ByBuilding;
			if (questByBuilding != null && requiredType != null) {
				int level = questByBuilding.Level;
				int countRequired = questByBuilding.CountRequired;

				// Example: count 3 at level 1 gives {name, "3"}; count 3 at level 5 gives {"3",
				// name, "5"}. A count or level below 1 matches none of the four cases and falls
				// through to the later checks.
				if (countRequired > 1 && level == 1) {
					result.FirstParameter = requiredType.Name;
					result.SecondParameter = countRequired.ToString(CultureInfo.InvariantCulture);
					return result;
				}
				if (countRequired == 1 && level == 1) {
					result.FirstParameter = requiredType.Name;
					return result;
				}
				if (countRequired == 1 && level > 1) {
					result.FirstParameter = requiredType.Name;
					result.SecondParameter = level.ToString(CultureInfo.InvariantCulture);
					return result;
				}
				if (countRequired > 1 && level > 1) {
					result.FirstParameter = countRequired.ToString(CultureInfo.InvariantCulture);
					result.SecondParameter = requiredType.Name;
					result.ThirdParameter = level.ToString(CultureInfo.InvariantCulture);
					return result;
				}
			}

			if (questCompletion.ByTechnology != null && requiredType != null) {
				result.FirstParameter = requiredType.Name;
				result.SecondParameter = questCompletion.ByTechnology.Level.ToString(CultureInfo.InvariantCulture);
				return result;
			}

			// A troop count of 1 adds no parameters here and falls through.
			if (questCompletion.ByTroops != null && questCompletion.ByTroops.CountRequired > 1 && requiredType != null) {
				result.FirstParameter = requiredType.Name;
				result.SecondParameter = questCompletion.ByTroops.CountRequired.ToString(CultureInfo.InvariantCulture);
				return result;
			}

			if (questCompletion.ByStats != null) {
				result.FirstParameter = questCompletion.ByStats.ValueRequired.ToString(CultureInfo.InvariantCulture);
				return result;
			}

			if (questCompletion.ByAbility != null) {
				var abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(questCompletion.ByAbility.AbilityId);
				if (abilityType != null) {
					result.FirstParameter = abilityType.Name;
				}
				result.SecondParameter = questCompletion.ByAbility.Level.ToString(CultureInfo.InvariantCulture);
			}

			// dynamic mine head change
			if (questCompletion.DynamicMine != null) {
				var dynamicMineLockData = questCompletion.DynamicMine;
				var dynamicMineType = dynamicMineLockData.ResourceTypeId;
				var mineName = GetDynamicMineNameByType(dynamicMineType);
				// CaptureAndCollect swaps the order: the resource amount goes first and the mine
				// name second. Other action types add nothing.
				switch (dynamicMineLockData.ActionType) {
				case DynamicMineQuestActionType.CaptureAndDefend:
					result.FirstParameter = mineName;
					if (dynamicMineLockData.MinutesToDefend != null) {
						result.SecondParameter = FormatHelper.GetDateTimeString(
							TimeSpan.FromMinutes(dynamicMineLockData.MinutesToDefend.Value), DateFormatModes.Full);
					}
					break;
				case DynamicMineQuestActionType.CaptureAndCollect:
					result.SecondParameter = mineName;
					if (dynamicMineLockData.ResourcesToCollect != null) {
						double countResources = dynamicMineLockData.ResourcesToCollect.Value;
						result.FirstParameter = countResources.ToString(CultureInfo.InvariantCulture);
					}
					break;
				case DynamicMineQuestActionType.FightOff:
					result.FirstParameter = mineName;
					break;
				}
			}

			// raid (robbery) head change
			if (quest.CategoryId == QuestCategoryId.Robbery) {
				var questByBattle = questCompletion.ByBattle;
				var questByLocation = questCompletion.RaidLocation;

				// Exactly one of these branches can return, chosen by which of level, robbery
				// count and target resources are set; target power points are used only when none
				// of the earlier combinations match. If no branch matches, the raid location is
				// tried.
				if (questByBattle != null) {
					if (questByBattle.MinDemandedUserLevel != null && questByBattle.InitialRobberyCount == null) {
						result.FirstParameter = questByBattle.MinDemandedUserLevel.Value.ToString(CultureInfo.InvariantCulture);
						return result;
					} else if (questByBattle.MinDemandedUserLevel == null && questByBattle.InitialRobberyCount != null && questByBattle.TargetResources == null) {
						result.FirstParameter = questByBattle.InitialRobberyCount.Value.ToString(CultureInfo.InvariantCulture);
						return result;
					} else if (questByBattle.MinDemandedUserLevel != null && questByBattle.InitialRobberyCount != null && questByBattle.TargetResources == null) {
						result.FirstParameter = questByBattle.MinDemandedUserLevel.Value.ToString(CultureInfo.InvariantCulture);
						result.SecondParameter = questByBattle.InitialRobberyCount.Value.ToString(CultureInfo.InvariantCulture);
						return result;
					} else if (questByBattle.InitialRobberyCount != null && questByBattle.TargetResources != null) {
						result.FirstParameter = questByBattle.TargetResources.Value.ToString(CultureInfo.InvariantCulture);
						result.SecondParameter = questByBattle.InitialRobberyCount.Value.ToString(CultureInfo.InvariantCulture);
						return result;
					} else if (questByBattle.InitialRobberyCount == null && questByBattle.TargetResources != null) {
						result.FirstParameter = questByBattle.TargetResources.Value.ToString(CultureInfo.InvariantCulture);
						return result;
					} else if (questByBattle.TargetPowerPoints != null) {
						result.FirstParameter = questByBattle.TargetPowerPoints.Value.ToString(CultureInfo.InvariantCulture);
						return result;
					}
				}

				if (questByLocation != null) {
					// Location count is preferred over location level; this ToString uses the
					// current culture, unlike the invariant formatting above.
					result.FirstParameter = (questByLocation.InitialLocationsCount ?? questByLocation.LocationLevel).ToString();
				}
			}

			return result;
		}

		/// <summary>
		/// Null, or any resource type other than the three listed, gives an empty string.
		/// </summary>
		public static string GetDynamicMineNameByType(ResourceTypeId? resourceTypeId) {
			if (resourceTypeId == null) {
				return string.Empty;
			}

			string localizationId = string.Empty;
			if (resourceTypeId != null) {
				switch (resourceTypeId.Value) {
					case ResourceTypeId.Money:
						localizationId = "forms-questInfo-dynamicMineType-money";
						break;
					case ResourceTypeId.Uranium:
						localizationId = "forms-questInfo-dynamicMineType-uranium";
						break;
					case ResourceTypeId.Titanite:
						localizationId = "forms-questInfo-dynamicMineType-titanite";
						break;
				}
			}
			return !string.IsNullOrEmpty(localizationId) ? Localizer.Instance.Localize(localizationId) : string.Empty;
		}

		/// <summary>
		/// A null scene object passes a null type, so the building, technology and troop parameters
		/// are skipped.
		/// </summary>
		public static string GetQuestTitle(Quest quest, QuestState questState, SceneObject requiredSot, bool useText = false) {
			return GetQuestTitle(quest, questState, requiredSot != null ? requiredSot.Type : null, useText);
		}

		/// <summary>
		/// Returns 0 for null inputs or when the quest has no building completion; otherwise the
		/// level comes from BuildingFormatHelper for the object's type.
		/// </summary>
		public static int GetRequiredBuildingLevel(UserReadGuard user, QuestState questState, SceneObject requiredSceneObject) {
			if (requiredSceneObject == null || questState == null) {
				return 0;
			}
			var completionByBuilding = user.Quests.GetCompletionByBuilding(questState);
			var requiredLevel = completionByBuilding != null
				? BuildingFormatHelper.GetBuildingPreviewLevel(requiredSceneObject.Type, completionByBuilding.Level)
				: 0;
			return requiredLevel;
		}

		public static string GetQuestTitle(Quest quest, QuestState questState, SceneObjectType requiredType, bool useText = false) {
			QuestNameParameters titleParameters = GetQuestTitleParameters(quest, questState, requiredType, useText);
			string result;
			// string.Format throws when the format string is null, has malformed braces or uses a
			// placeholder index above 2; any such failure yields an empty title.
			try {
				result = string.Format(titleParameters.BaseNameString,
					titleParameters.FirstParameter,
					titleParameters.SecondParameter,
					titleParameters.ThirdParameter
				);
			} catch (Exception) {
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Same precedence as GetRequiredSot, extended with stats; a raid location returns -1, and
		/// anything else falls back to the prototype id.
		/// </summary>
		public static Int32 GetQuestIconId(QuestState questState) {
			var completions = questState.Completions;
			if (completions == null || completions.Count == 0) {
				return questState.PrototypeId;
			}

			var completion = completions[0];
			if (completion.ByBuilding != null) {
				return completion.ByBuilding.SotId;
			}

			if (completion.ByTechnology != null) {
				return completion.ByTechnology.SotId;
			}

			if (completion.ByTroops != null) {
				return (int)completion.ByTroops.TroopsTypeId;
			}

			if (completion.ByStats != null) {
				return (int)completion.ByStats.StatsTypeId;
			}

			if (completion.RaidLocation != null) {
				return -1;
			}

			return questState.PrototypeId;
		}

		/// <summary>
		/// True only while HideUntil lies ahead of the current server time; null state or null
		/// HideUntil gives false.
		/// </summary>
		public static bool IsQuestStateSkipped(QuestState questState) {
			return questState != null
				&& questState.HideUntil != null
				&& questState.HideUntil > ServerTime.UtcNow;
		}

		/// <summary>
		/// Skippable only when the first completion is a client completion with the Skipped code
		/// and the quest is not yet completed.
		/// </summary>
		public static bool IsQuestCanBeSkipped(QuestState questState) {
			return questState.Completions != null
				&& questState.Completions.Count > 0
				&& questState.Completions[0].ByClient != null
				&& questState.Completions[0].ByClient.Code == QuestCompletionByClientCode.Skipped
				&& questState.StateId != QuestStateId.Completed;
		}

		/// <summary>
		/// Both tables are indexed by the kind's int value, and the VIP level indexes the per-kind
		/// bonus list. With a refresh limit of 5 and a bonus of 2, the result is 7.
		/// </summary>
		public static int GetMaxDailyQuestsByKindAndVip(DailyQuestKind questKind, int vipLevel) {
			int maxCountByVip = StaticData.Current.DailyQuestData.RefreshLimitByKind[(int)questKind];
			int bonusPerKind = StaticData.Current.DailyQuestData.QuestCountBonusByVipLevel[(int)questKind][vipLevel];
			return maxCountByVip + bonusPerKind;
		}

		public static void LockDailyUpdating(DailyQuestKind kind) {
			_lockeddailyType = kind;
		}

		public static void UnlockDailyUpdating() {
			_lockeddailyType = null;
		}

		/// <summary>
		/// True only when the locked kind equals the given kind; after unlocking it is false for
		/// every kind.
		/// </summary>
		public static bool CheckDailyQuestsUpdatingLock(DailyQuestKind kind) {
			return _lockeddailyType != null && _lockeddailyType == kind;
		}
	}
}
