/*
 * Answers read-only questions about one user's quests by joining each opened QuestState, held in
 * UserQuestData.OpenedStateById, to its Quest definition in the Quests dictionary through the
 * state's QuestId. Most list queries filter OpenedStates by category, completion state, deadline
 * and platform visibility, then order the result by the quest's Weight. Bonus lookups choose
 * between a prize built from player-selected slots and the fixed prize on the state or its quest.
 * Daily and first-deposit helpers combine the stored daily counters, static daily settings, server
 * time and the user's normalization time. The Quests dictionary and the counters are read here but
 * filled outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Quests
{
	public abstract class QuestWrapperReadOnly
	{
		/// <summary>
		/// Both bounds are inclusive in IsDynamicGift, so prototype ids 190000 and 199999 both
		/// count as dynamic gifts.
		/// </summary>
		public const int GiftDynamicMinPrototypeId = 190000;

		public const int GiftDynamicMaxPrototypeId = 199999;

		/// <summary>
		/// These events are declared for subscribers; nothing in this class invokes them.
		/// </summary>
		public UserEvent StatesChanged = new UserEvent("QuestWrapper.QuestStatesChanged");

		public UserEvent AggressiveStatesChanged = new UserEvent("QuestWrapper.AggressiveStatesChanged");

		public UserEvent DiscountStatesChanged = new UserEvent("QuestWrapper.DiscountStatesChanged");

		public UserEvent DailyQuestsChanged = new UserEvent("QuestWrapper.DailyQuestsChanged");

		public UserEvent<QuestState> QuestStateChanged = new UserEvent<QuestState>("QuestWrapper.QuestStateChanged");

		/// <summary>
		/// GetCurrentMethod runs inside this class's static initializer, so the logger is named
		/// after QuestWrapperReadOnly even when a derived instance logs through it.
		/// </summary>
		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Used only by IsRecommended: a state whose PrototypeId is listed here is never returned
		/// by GetRecommendedQuest.
		/// </summary>
		private static readonly int[] NotRecommendedPrototypes = new int[10] { 215001, 215000, -1, 80393, 80394, 70756, 70712, 70713, 70714, 70715 };

		/// <summary>
		/// Membership in this list is what IsVariaCategory tests; such states are left out of
		/// GetTemporaryQuests and are the only ones GetVariaQuests can return.
		/// </summary>
		private static readonly int[] VariaQuestsPrototypes = new int[13]
		{
			215001, 215000, -1, 80393, 80394, 70756, 220001, 220000, 70712, 70713,
			70714, 70715, 215003
		};

		/// <summary>
		/// Quests in these categories are left out of GetCompletedQuests, GetTemporaryQuests and
		/// the recommendation in IsRecommended.
		/// </summary>
		private static readonly QuestCategoryId[] IgnoredCategories = new QuestCategoryId[10]
		{
			QuestCategoryId.Daily,
			QuestCategoryId.FirstDeposit,
			QuestCategoryId.GlobalMission,
			QuestCategoryId.PvP,
			QuestCategoryId.Tournament,
			QuestCategoryId.GiftBoxes,
			QuestCategoryId.Treasure,
			QuestCategoryId.GiftDiscount,
			QuestCategoryId.GlobalEventGift,
			QuestCategoryId.DynamicMine
		};

		/// <summary>
		/// A Completed state whose prototype is listed here is never reported as failed by
		/// IsFailed.
		/// </summary>
		private static readonly int[] SocialClientQuests = new int[0];

		/// <summary>
		/// Compared against the static MaximumClosedQuests in IsClosedDailyLimitReached; it is not
		/// changed in this class.
		/// </summary>
		protected int ClosedDailyQuestsCount;

		/// <summary>
		/// These three counters back GetDailyQuestCountByKind: Alliance and Vip kinds have their
		/// own counter and any other kind reads DailyQuestCount.
		/// </summary>
		protected int DailyQuestCount;

		protected int DailyQuestAllianceCount;

		protected int DailyQuestVipCount;

		protected UserQuestData QuestData;

		/// <summary>
		/// Quest definitions keyed by quest id. Queries that look a state's quest up with
		/// TryGetValue skip states without a definition, but IsCompleted, IsFailed and
		/// GetMinLevelAchievement read the definition directly and need it present.
		/// </summary>
		protected Dictionary<int, Quest> Quests = new Dictionary<int, Quest>();

		/// <summary>
		/// Ids here count as known in GetKnownQuestsIds even though they are no longer among the
		/// opened states.
		/// </summary>
		protected List<int> RemovedStates;

		protected UserWrapper User;

		/// <summary>
		/// Dictionary.Values is a live view, so the lazy queries built on it reflect the
		/// dictionary's contents at the time they are enumerated, not when they were created.
		/// </summary>
		public IEnumerable<QuestState> OpenedStates => QuestData.OpenedStateById.Values;

		public List<QuestState> ClientStates { get; protected set; }

		public List<QuestState> StatesWithDeadline { get; protected set; }

		public QuestState RaidStoryState { get; protected set; }

		public QuestState BraredexIdState { get; protected set; }

		public QuestState EnterWebVersionState { get; protected set; }

		public QuestState FacebookIdState { get; protected set; }

		public QuestState BindAccountState { get; protected set; }

		public UserQuestDataDaily DailyQuestData => QuestData.DailyData;

		public UserQuestDataDiscount DiscountData => QuestData.DiscountData;

		/// <summary>
		/// Returns null for an unknown id instead of throwing, through GetQuestById.
		/// </summary>
		public Quest this[int questId] => GetQuestById(questId);

		/// <summary>
		/// The raw user supplies the quest data, while the wrapper is kept as User for its
		/// normalization time and global events.
		/// </summary>
		protected QuestWrapperReadOnly(User user, UserWrapper wrapper)
		{
			ClientStates = new List<QuestState>();
			StatesWithDeadline = new List<QuestState>();
			RemovedStates = new List<int>();
			User = wrapper;
			// Cache is called here once, before any query reads QuestData.
			QuestData = UpdatableUtils.MustBeUpdatable(user.GameData.QuestData);
			QuestData.Cache();
		}

		/// <summary>
		/// Delegates to GetStateByPrototype, which scans every opened state; several states sharing
		/// a prototype still give true.
		/// </summary>
		public bool HasOpenStateByPrototype(int prototypeId)
		{
			return GetStateByPrototype(prototypeId) != null;
		}

		public bool HasOpenState(int questId)
		{
			return QuestData.OpenedStateById.ContainsKey(questId);
		}

		/// <summary>
		/// Linear scan; when several open states share a prototype, the first one in dictionary
		/// enumeration order is returned, or null when none match.
		/// </summary>
		public QuestState GetStateByPrototype(int id)
		{
			return (from q in OpenedStates
				where q.PrototypeId == id
				select q).FirstOrDefault();
		}

		/// <summary>
		/// Null when no opened state has this quest id.
		/// </summary>
		public QuestState GetStateByQuestId(int id)
		{
			QuestState state;
			QuestData.OpenedStateById.TryGetValue(id, out state);
			return state;
		}

		/// <summary>
		/// Scans definitions, not states, so this can find a quest the user has no open state for;
		/// the first match in enumeration order wins.
		/// </summary>
		public Quest GetByPrototype(int prototypeId)
		{
			foreach (Quest quest in Quests.Values)
			{
				if (quest.PrototypeId == prototypeId)
				{
					return quest;
				}
			}
			return null;
		}

		/// <summary>
		/// A state counts as completed only when its StateId is Completed and
		/// IsCompletionsCompleted passes; a Completed state that fails that check is what IsFailed
		/// reports instead.
		/// </summary>
		public bool IsCompleted(QuestState state)
		{
			if (state.StateId != QuestStateId.Completed)
			{
				return false;
			}
			return IsCompletionsCompleted(state);
		}

		/// <summary>
		/// States that are not yet in the Completed state are neither failed nor completed, so both
		/// IsCompleted and IsFailed return false for them.
		/// </summary>
		public bool IsFailed(QuestState state)
		{
			if (state.StateId != QuestStateId.Completed)
			{
				return false;
			}
			if (SocialClientQuests.Contains(state.PrototypeId))
			{
				return false;
			}
			return !IsCompletionsCompleted(state);
		}

		private Quest GetQuestById(int questId)
		{
			Quests.TryGetValue(questId, out var quest);
			return quest;
		}

		/// <summary>
		/// Applies per-category rules to decide whether a Completed state really met its goals; the
		/// state's quest must be in Quests because its CategoryId is read without a null check.
		/// </summary>
		private bool IsCompletionsCompleted(QuestState state)
		{
			Quest quest = this[state.QuestId];
			// Evaluates to false when Completions is null, so such a state takes the general
			// branch below.
			bool hasBuildingCompletion = state.Completions?.Exists((QuestCompletion c) => c.ByBuilding != null) ?? false;
			// PvP and DynamicMine quests pass regardless of their completions.
			if (quest.CategoryId == QuestCategoryId.PvP || quest.CategoryId == QuestCategoryId.DynamicMine)
			{
				return true;
			}
			if (hasBuildingCompletion && quest.CategoryId == QuestCategoryId.Features)
			{
				foreach (QuestCompletion completion in state.Completions)
				{
					if (completion.StateId == QuestCompletionStateId.Completed)
					{
						return true;
					}
				}
			}
			else
			{
				// General rule: every completion must be Completed, except those carrying a Daily
				// part, which are ignored. For example [Completed, InProgress with Daily] passes,
				// while [Completed, InProgress without Daily] fails; a null list passes.
				foreach (QuestCompletion item in state.Completions ?? Enumerable.Empty<QuestCompletion>())
				{
					if (item.StateId != QuestCompletionStateId.Completed && item.Daily == null)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// False when the wizard data or its completed list is missing, so a user without wizard
		/// data reports no wizard as done.
		/// </summary>
		public bool IsWizardCompleted(WizardKindId kindId)
		{
			if (QuestData.WizardData == null || QuestData.WizardData.CompletedWizards == null)
			{
				return false;
			}
			return QuestData.WizardData.CompletedWizards.Contains(kindId);
		}

		/// <summary>
		/// Example: prototype 195000 gives true, 200000 gives false, 189999 gives false.
		/// </summary>
		public bool IsDynamicGift(QuestState state)
		{
			if (state.PrototypeId >= GiftDynamicMinPrototypeId)
			{
				return state.PrototypeId <= GiftDynamicMaxPrototypeId;
			}
			return false;
		}

		/// <summary>
		/// Static, so it can be called without a wrapper instance; it depends only on the state's
		/// PrototypeId.
		/// </summary>
		public static bool IsVariaCategory(QuestState state)
		{
			if (VariaQuestsPrototypes == null)
			{
				return false;
			}
			return VariaQuestsPrototypes.Contains(state.PrototypeId);
		}

		/// <summary>
		/// HideOnClient is treated as a set of platform bits; a quest with no value is visible
		/// everywhere.
		/// </summary>
		protected bool IsQuestCompatibleWithPlatform(Quest quest)
		{
			if (!quest.HideOnClient.HasValue)
			{
				return true;
			}
			// Any device that is not iOS is mapped to the Android platform.
			QuestPlatformId questPlatformId = ((AppModel.Settings.Device.DeviceType != DeviceOSId.iOs) ? QuestPlatformId.Android : QuestPlatformId.IOS);
			QuestPlatformId? hideOnClient = quest.HideOnClient;
			// Example: HideOnClient set to IOS on an iOS device gives a non-zero AND, so the quest
			// is hidden; on an Android device the AND is zero and it stays visible.
			if ((hideOnClient & questPlatformId).GetValueOrDefault() > 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Positive while the deadline is ahead of server UTC time, zero or negative once it has
		/// passed, null when the state has no deadline.
		/// </summary>
		public TimeSpan? LeftTimeToDeadLine(QuestState questState)
		{
			if (!questState.TimeDeadline.HasValue)
			{
				return null;
			}
			return questState.TimeDeadline.Value - AppModel.ServerTime.UtcNow;
		}

		/// <summary>
		/// True once the state's deadline has passed; a state without one never is.
		/// </summary>
		public bool IsCompletedByDeadline(QuestState questState)
		{
			var left = LeftTimeToDeadLine(questState);
			return left.HasValue && left.Value <= TimeSpan.Zero;
		}

		/// <summary>
		/// Never null: missing fluent data or a missing id list both give an empty sequence.
		/// </summary>
		public IEnumerable<int> CompletedFluentQuests
		{
			get
			{
				if (QuestData.FluentData == null)
				{
					return Enumerable.Empty<int>();
				}
				if (QuestData.FluentData.CompletedQuestIds == null)
				{
					return Enumerable.Empty<int>();
				}
				return QuestData.FluentData.CompletedQuestIds;
			}
		}

		/// <summary>
		/// Keeps defined quest ids that are either opened or in RemovedStates;
		/// RemovedStates.Contains is a linear search per key.
		/// </summary>
		public List<int> GetKnownQuestsIds()
		{
			return Quests.Keys.Where((int q) => QuestData.OpenedStateById.ContainsKey(q) || RemovedStates.Contains(q)).ToList();
		}

		/// <summary>
		/// Counts completed fluent quest ids that static data marks as tutorial quests, minus the
		/// excluded id.
		/// </summary>
		public int GetCompletedTutorialQuestsAmount()
		{
			return CompletedFluentQuests.Count((int questId) => StaticData.Current.IsTutorialQuest(questId) && questId != -200001 && questId != -200001);
		}

		/// <summary>
		/// Returns the first open, not completed, platform-visible state with a raid-location
		/// completion that has neither StepId nor StoryId set; states without a definition are
		/// skipped.
		/// </summary>
		public QuestState GetRaidLocactionState()
		{
			return OpenedStates.FirstOrDefault(delegate(QuestState state)
			{
				if (state.StateId == QuestStateId.Completed)
				{
					return false;
				}
				if (state.Completions == null)
				{
					return false;
				}
				if (!Quests.TryGetValue(state.QuestId, out var quest))
				{
					return false;
				}
				if (!IsQuestCompatibleWithPlatform(quest))
				{
					return false;
				}
				foreach (QuestCompletion completion in state.Completions)
				{
					if (completion.RaidLocation != null && !completion.RaidLocation.StepId.HasValue && !completion.RaidLocation.StoryId.HasValue)
					{
						return true;
					}
				}
				return false;
			});
		}

		/// <summary>
		/// Collects GlobalEventGift states whose deadline is still in the future; a state with no
		/// deadline or with zero or fewer seconds left is excluded.
		/// </summary>
		public List<QuestState> GetGiftStates()
		{
			List<QuestState> giftStates = new List<QuestState>();
			foreach (QuestState openedState in OpenedStates)
			{
				int questId = openedState.QuestId;
				if (!Quests.TryGetValue(questId, out var quest))
				{
					continue;
				}
				TimeSpan? timeLeft = LeftTimeToDeadLine(openedState);
				if (quest.CategoryId == QuestCategoryId.GlobalEventGift && timeLeft.HasValue && timeLeft.Value.TotalSeconds > 0.0)
				{
					giftStates.Add(openedState);
				}
			}
			return giftStates;
		}

		/// <summary>
		/// Lazy: completed states whose quest is defined and not in IgnoredCategories, in
		/// dictionary order.
		/// </summary>
		public IEnumerable<QuestState> GetCompletedQuests()
		{
			return OpenedStates.Where(delegate(QuestState state)
			{
				Quest quest;
				return state.StateId == QuestStateId.Completed && Quests.TryGetValue(state.QuestId, out quest) && !IgnoredCategories.Contains(quest.CategoryId);
			});
		}

		/// <summary>
		/// Only states with a deadline qualify; completed ones are kept only when considerCompleted
		/// is true, and varia prototypes are excluded so they appear only through GetVariaQuests.
		/// </summary>
		public IEnumerable<QuestState> GetTemporaryQuests(bool considerCompleted)
		{
			return OpenedStates.Where(delegate(QuestState state)
			{
				if (!state.TimeDeadline.HasValue)
				{
					return false;
				}
				if (!considerCompleted && state.StateId == QuestStateId.Completed)
				{
					return false;
				}
				if (!Quests.TryGetValue(state.QuestId, out var quest))
				{
					return false;
				}
				if (IsVariaCategory(state))
				{
					return false;
				}
				return (!IgnoredCategories.Contains(quest.CategoryId) && IsQuestCompatibleWithPlatform(quest)) ? true : false;
			});
		}

		/// <summary>
		/// Lazy: open, not completed varia states that are platform-visible and whose HideUntil, if
		/// set, is not later than server UTC time.
		/// </summary>
		public IEnumerable<QuestState> GetVariaQuests()
		{
			return OpenedStates.Where(delegate(QuestState state)
			{
				if (!Quests.TryGetValue(state.QuestId, out var quest))
				{
					return false;
				}
				DateTime? hideUntil = state.HideUntil;
				if (hideUntil.HasValue)
				{
					DateTime? hideUntil2 = state.HideUntil;
					// Example: HideUntil one hour ahead hides the state now; once server time
					// passes it, the state shows again.
					if (hideUntil2.HasValue && hideUntil2 > AppModel.ServerTime.UtcNow)
					{
						return false;
					}
				}
				return (state.StateId != QuestStateId.Completed && IsVariaCategory(state) && IsQuestCompatibleWithPlatform(quest)) ? true : false;
			});
		}

		/// <summary>
		/// These category wrappers inherit GetQuests' rules, so states with a deadline and
		/// completed states never appear through them.
		/// </summary>
		public IEnumerable<QuestState> GetTutorialQuests()
		{
			return GetQuests(QuestCategoryId.Tutorial);
		}

		public IEnumerable<QuestState> GetConstructionQuests()
		{
			return GetQuests(QuestCategoryId.Construction);
		}

		public IEnumerable<QuestState> GetResearchQuests()
		{
			return GetQuests(QuestCategoryId.Research);
		}

		public IEnumerable<QuestState> GetAbilityQuests()
		{
			return GetQuests(QuestCategoryId.DragonAbilityResearch);
		}

		/// <summary>
		/// Passing true also returns DynamicMine states that are already completed.
		/// </summary>
		public IEnumerable<QuestState> GetDynamicMineQuests(bool needCompletedState)
		{
			return GetQuests(QuestCategoryId.DynamicMine, needCompletedState);
		}

		public IEnumerable<QuestState> GetOpenedStoryQuests()
		{
			IEnumerable<QuestState> quests = GetQuests(QuestCategoryId.RaidStory);
			// Each RaidStory state reaching this line needs a non-null Completions list, since Any
			// is called on it directly.
			return quests.Where((QuestState state) => state.Completions.Any((QuestCompletion completion) => completion.RaidLocation != null));
		}

		/// <summary>
		/// Builds the military list in a fixed order: story quests when StoryRaidsEnabled, the
		/// first Raid quest, the lightest troop quest, a few extra troop quests, then one quest for
		/// each listed stats type.
		/// </summary>
		public List<QuestState> GetSortedMilitaryQuests()
		{
			List<QuestState> quests = (from q in GetQuests(QuestCategoryId.Military)
				where q.Completions != null
				select q).ToList();
			IEnumerable<QuestState> storyQuests = ((!AppModel.Settings.Features.StoryRaidsEnabled) ? null : GetOpenedStoryQuests());
			QuestState raidQuest = GetQuests(QuestCategoryId.Raid).FirstOrDefault();
			// Only the first completion is examined, so every Military state here needs at least
			// one completion; ordering by Weight makes the lowest-weight troop quest the main one.
			QuestState unitMainQuest = (from q in quests.Where((QuestState q) => !(q.Completions[0].ByTroops == null)).OrderBy((QuestState q) => this[q.QuestId].Weight)
				select q).FirstOrDefault();
			// Example: with a main troop quest found, up to two extra troop quests are taken;
			// without one, only one.
			int count = ((unitMainQuest == null) ? 1 : 2);
			// Extras keep GetQuests' weight order, need a weight above 2, and must train a
			// different troop type than the main quest, which also keeps the main quest itself out
			// of this list.
			IEnumerable<QuestState> extraTroopQuests = (from q in quests.Where((QuestState q) => q.Completions[0].ByTroops != null && this[q.QuestId].Weight > 2 && (unitMainQuest == null || q.Completions[0].ByTroops.TroopsTypeId != unitMainQuest.Completions[0].ByTroops.TroopsTypeId))
				select q).Take(count);
			List<QuestState> sortedQuests = new List<QuestState>();
			if (storyQuests != null)
			{
				sortedQuests.AddRange(storyQuests);
			}
			Add(sortedQuests, raidQuest);
			Add(sortedQuests, unitMainQuest);
			sortedQuests.AddRange(extraTroopQuests);
			// List.Find returns the first match, which is the lowest-weight quest of that stats
			// type because quests is already weight-ordered.
			Add(sortedQuests, quests.Find((QuestState q) => CheckAchievementType(q, StatsTypeId.SuccessfulAttack)));
			Add(sortedQuests, quests.Find((QuestState q) => CheckAchievementType(q, StatsTypeId.SuccessfulIntelligence)));
			Add(sortedQuests, quests.Find((QuestState q) => CheckAchievementType(q, StatsTypeId.ReinforcementsSent)));
			Add(sortedQuests, quests.Find((QuestState q) => CheckAchievementType(q, StatsTypeId.ArtilleryTroopsTraining)));
			Add(sortedQuests, quests.Find((QuestState q) => CheckAchievementType(q, StatsTypeId.ArmouredTroopsTraining)));
			Add(sortedQuests, quests.Find((QuestState q) => CheckAchievementType(q, StatsTypeId.AerospaceTroopsTraining)));
			Add(sortedQuests, quests.Find((QuestState q) => CheckAchievementType(q, StatsTypeId.InfantryTroopsTraining)));
			Add(sortedQuests, quests.Find((QuestState q) => CheckAchievementType(q, StatsTypeId.DefensiveBuildings)));
			return sortedQuests;
		}

		/// <summary>
		/// Skips nulls so callers can pass a possibly missing lookup result directly.
		/// </summary>
		private static void Add(List<QuestState> list, QuestState state)
		{
			if (state != null)
			{
				list.Add(state);
			}
		}

		/// <summary>
		/// Keeps states whose quest is defined, in the given category, not completed unless
		/// needCompletedState, without a deadline and platform-visible, ordered by ascending
		/// Weight; the query is deferred until enumerated.
		/// </summary>
		public IEnumerable<QuestState> GetQuests(QuestCategoryId category, bool needCompletedState = false)
		{
			return from state in OpenedStates
				where Quests.TryGetValue(state.QuestId, out var quest) ? (quest.CategoryId == category && (needCompletedState || state.StateId != QuestStateId.Completed) && !state.TimeDeadline.HasValue && IsQuestCompatibleWithPlatform(quest)) : false
				orderby this[state.QuestId].Weight
				select state;
		}

		/// <summary>
		/// Null for a null state, a null or empty completion list, or no matching completion;
		/// otherwise the first match in list order.
		/// </summary>
		public QuestCompletion GetCompletion(QuestState state, Predicate<QuestCompletion> filter)
		{
			if (state == null || state.Completions == null || state.Completions.Count == 0)
			{
				return null;
			}
			QuestCompletion questCompletion = state.Completions.Find(filter);
			if (questCompletion == null)
			{
				return null;
			}
			return questCompletion;
		}

		/// <summary>
		/// Prefers a building completion with CountBuilt of zero and falls back to the first
		/// building completion. Example: [building CountBuilt 2, building CountBuilt 0] returns the
		/// second one.
		/// </summary>
		public QuestCompletionByBuilding GetCompletionByBuilding(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.ByBuilding != null && c.ByBuilding.CountBuilt == 0);
			if (completion != null)
			{
				return completion.ByBuilding;
			}
			QuestCompletion anyBuildingCompletion = GetCompletion(questState, (QuestCompletion c) => c.ByBuilding != null);
			if (anyBuildingCompletion != null)
			{
				return anyBuildingCompletion.ByBuilding;
			}
			return null;
		}

		/// <summary>
		/// This and the following lookups return the part of the first completion of their kind, or
		/// null when the state has none.
		/// </summary>
		public QuestCompletionByStats GetCompletionByStats(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.ByStats != null);
			if (completion != null)
			{
				return completion.ByStats;
			}
			return null;
		}

		public QuestCompletionByClient GetCompletionByClient(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.ByClient != null);
			if (completion != null)
			{
				return completion.ByClient;
			}
			return null;
		}

		public QuestCompletionByAbility GetCompletionByAbility(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.ByAbility != null);
			if (completion != null)
			{
				return completion.ByAbility;
			}
			return null;
		}

		public QuestCompletionDynamicMine GetCompletionByDynamicMine(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.DynamicMine != null);
			if (completion != null)
			{
				return completion.DynamicMine;
			}
			return null;
		}

		public QuestCompletionByTroops GetCompletionByTroops(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.ByTroops != null);
			if (completion != null)
			{
				return completion.ByTroops;
			}
			return null;
		}

		public QuestCompletionTournament GetCompletionByTournament(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.Tournament != null);
			if (completion != null)
			{
				return completion.Tournament;
			}
			return null;
		}

		public QuestCompletionByTechnology GetCompletionByTechnology(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.ByTechnology != null);
			if (completion != null)
			{
				return completion.ByTechnology;
			}
			return null;
		}

		public QuestCompletionByDrawingOrTechnology GetCompletionByDrawingOrTechnology(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.ByDrawingOrTechnology != null);
			if (completion != null)
			{
				return completion.ByDrawingOrTechnology;
			}
			return null;
		}

		public QuestCompletionRaidLocation GetCompletionByRaidLocation(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.RaidLocation != null);
			if (completion != null)
			{
				return completion.RaidLocation;
			}
			return null;
		}

		public QuestCompletionByBattle GetCompletionByBattle(QuestState questState)
		{
			QuestCompletion completion = GetCompletion(questState, (QuestCompletion c) => c.ByBattle != null);
			if (completion != null)
			{
				return completion.ByBattle;
			}
			return null;
		}

		/// <summary>
		/// Logs an error and returns null when the state's quest is not in Quests.
		/// </summary>
		public UserPrize GetBonuses(QuestState state, List<int> selectableBonusesIds = null)
		{
			if (state == null)
			{
				return null;
			}
			Quest questById = GetQuestById(state.QuestId);
			if (questById == null)
			{
				Log.ErrorFormat("Hasn't quest with such id: {0}", state.QuestId);
				return null;
			}
			return GetBonuses(questById, state, selectableBonusesIds);
		}

		/// <summary>
		/// Selection applies only when ids are given, the quest defines slots, the id count equals
		/// the slot count and every quest slot has a bonus whose id is listed. Example: two slots
		/// holding ids 7 and 9 with ids [7, 9] selects; ids [7] falls back. The check reads the
		/// quest's slots, while GetSelectedBonuses builds the prize from the state's slots.
		/// </summary>
		public UserPrize GetBonuses(Quest quest, QuestState state, List<int> selectableBonusesIds = null)
		{
			List<SelectableBonusSlot> selectableBonuses = quest.SelectableBonuses;
			bool useSelection = selectableBonusesIds != null && selectableBonuses != null && selectableBonusesIds.Count == quest.SelectableBonuses.Count && selectableBonuses.All((SelectableBonusSlot slot) => slot.Bonuses.Any((UserPrize item) => selectableBonusesIds.Contains(item.BonusesId)));
			UserPrize result;
			if (useSelection)
			{
				result = GetSelectedBonuses(state, selectableBonusesIds);
			}
			else
			{
				// A prize on the state takes precedence over the quest's default prize.
				result = state.Bonuses ?? quest.Bonuses;
			}
			return result;
		}

		/// <summary>
		/// Unlike GetBonuses, selection needs only a non-null id list and state slots, with no
		/// count or per-slot match check.
		/// </summary>
		public UserPrize GetEarnedBonuses(Quest quest, QuestState state, List<int> selectableBonusesIds = null)
		{
			List<SelectableBonusSlot> selectableBonuses = state.SelectableBonuses;
			bool useSelection = selectableBonusesIds != null && selectableBonuses != null;
			UserPrize result;
			if (useSelection)
			{
				result = GetSelectedBonuses(state, selectableBonusesIds);
			}
			else
			{
				result = state.Bonuses ?? quest.Bonuses;
			}
			return result;
		}

		/// <summary>
		/// For each state slot, the one bonus whose id is in the list is merged into a new prize;
		/// slots with no match are dropped. SingleOrDefault throws when a slot holds more than one
		/// listed id. Missing input gives an empty prize, not null.
		/// </summary>
		private static UserPrize GetSelectedBonuses(QuestState questState, List<int> selectableBonusesIds)
		{
			UserPrize userPrize = new UserPrize();
			if (selectableBonusesIds == null || questState == null || questState.SelectableBonuses == null)
			{
				return userPrize;
			}
			foreach (UserPrize item in (from slot in (from slot in questState.SelectableBonuses
					select slot.Bonuses.SingleOrDefault((UserPrize item) => selectableBonusesIds.Contains(item.BonusesId))).Where((UserPrize slot) => slot != null)
				select slot).ToList())
			{
				userPrize = userPrize.Merge(item);
			}
			return userPrize;
		}

		/// <summary>
		/// Unknown quests are treated as not daily; the Vip and Alliance checks below follow the
		/// same rule.
		/// </summary>
		public bool IsDailyState(QuestState state)
		{
			Quest quest = this[state.QuestId];
			if (quest == null)
			{
				return false;
			}
			return quest.CategoryId == QuestCategoryId.Daily;
		}

		public bool IsDailyVipState(QuestState state)
		{
			Quest quest = this[state.QuestId];
			if (quest == null)
			{
				return false;
			}
			if (quest.CategoryId == QuestCategoryId.Daily && quest.DailyQuestKind == DailyQuestKind.Vip)
			{
				return true;
			}
			return false;
		}

		public bool IsDailyAllianceState(QuestState state)
		{
			Quest quest = this[state.QuestId];
			if (quest == null)
			{
				return false;
			}
			if (quest.CategoryId == QuestCategoryId.Daily && quest.DailyQuestKind == DailyQuestKind.Alliance)
			{
				return true;
			}
			return false;
		}

		public bool IsClosedDailyLimitReached()
		{
			// Uses >=, so reaching the maximum already counts as the limit.
			return ClosedDailyQuestsCount >= StaticData.Current.DailyQuestData.MaximumClosedQuests;
		}

		/// <summary>
		/// Platform-visible daily states, first sorted by the first completion's duration, then
		/// grouped by state: InProgress first, Completed second, the state with enum value 0 third,
		/// all others last. OrderBy is stable, so the duration order holds within each group.
		/// </summary>
		public IEnumerable<QuestState> GetDailyQuests()
		{
			List<QuestState> dailyStates = OpenedStates.Where(delegate(QuestState state)
			{
				Quest quest;
				return Quests.TryGetValue(state.QuestId, out quest) ? (quest.CategoryId == QuestCategoryId.Daily && IsQuestCompatibleWithPlatform(quest)) : false;
			}).ToList();
			dailyStates.Sort(delegate(QuestState a, QuestState b)
			{
				if (a.Completions != null && b.Completions != null && a.Completions[0] != null && b.Completions[0] != null)
				{
					// Whenever both lists exist and their first entries are set, those first
					// completions need a non-null Daily part, since it is read here without a
					// check.
					return a.Completions[0].Daily.DurationMinutes.CompareTo(b.Completions[0].Daily.DurationMinutes);
				}
				return 0;
			});
			return from state in dailyStates
				orderby (state.StateId == QuestStateId.InProgress) ? 0 : ((state.StateId == QuestStateId.Completed) ? 1 : ((state.StateId != 0) ? 3 : 2))
				select state;
		}

		public int GetDailyQuestCountByKind(DailyQuestKind kind)
		{
			switch (kind)
			{
			case DailyQuestKind.Alliance:
				return DailyQuestAllianceCount;
			case DailyQuestKind.Vip:
				return DailyQuestVipCount;
			default:
				return DailyQuestCount;
			}
		}

		/// <summary>
		/// Example with a 4-hour delay and a last refresh at 10:00: at 12:00 with refreshes left it
		/// returns 14:00; at 15:00, or once RefreshesNumber reaches the daily limit, it returns
		/// midnight after the normalization time's date.
		/// </summary>
		public DateTime? GetNextDailyQuestsTime()
		{
			if (DailyQuestData == null)
			{
				return null;
			}
			StaticDailyQuestData dailyQuestData = StaticData.Current.DailyQuestData;
			DateTime time = User.Normalization.Time;
			DateTime nextRefreshTime = DailyQuestData.LastRefreshTime.AddHours(dailyQuestData.RefreshDelayHours);
			return (DailyQuestData.RefreshesNumber >= dailyQuestData.RefreshesNumberPerDay || time > nextRefreshTime) ? time.Date.AddDays(1.0) : nextRefreshTime;
		}

		public List<QuestState> GetFirstDepositStates()
		{
			List<QuestState> firstDepositStates = new List<QuestState>();
			// With HideAggressivePacks on, an active Treasure or GiftDiscount event hides every
			// first-deposit offer.
			if (AppModel.Settings.Features.HideAggressivePacks && (User.GlobalEvents.Treasure != null || User.GlobalEvents.GiftDiscount != null))
			{
				return firstDepositStates;
			}
			foreach (QuestState openedState in OpenedStates)
			{
				DateTime? firstDepositDeadline = openedState.FirstDepositDeadline;
				// States whose first-deposit deadline is earlier than the user's normalization
				// time are skipped.
				if (firstDepositDeadline.HasValue && firstDepositDeadline.Value < User.Normalization.Time)
				{
					continue;
				}
				// Open states whose quest is not in Quests are skipped.
				Quest quest = this[openedState.QuestId];
				if (quest != null && quest.CategoryId == QuestCategoryId.FirstDeposit)
				{
					firstDepositStates.Add(openedState);
				}
			}
			// Sorted by ascending first-deposit weight; a state without a first-deposit completion
			// sorts as weight 0.
			firstDepositStates.Sort(delegate(QuestState a, QuestState b)
			{
				QuestCompletion completionA = GetCompletion(a, (QuestCompletion c) => c.ByFirstDeposit != null);
				QuestCompletion completionB = GetCompletion(b, (QuestCompletion c) => c.ByFirstDeposit != null);
				int weightA = ((completionA != null) ? completionA.ByFirstDeposit.Weight : 0);
				int weightB = ((completionB != null) ? completionB.ByFirstDeposit.Weight : 0);
				return weightA.CompareTo(weightB);
			});
			return firstDepositStates;
		}

		/// <summary>
		/// Returns the first state in weight order unless a later one has ShowOnLogin, in which
		/// case that one wins. Example: [A, B with ShowOnLogin, C] gives B; [A, B] without the flag
		/// gives A.
		/// </summary>
		public QuestState GetFirstDepositState()
		{
			QuestState questState = null;
			foreach (QuestState firstDepositState in GetFirstDepositStates())
			{
				if (questState == null)
				{
					questState = firstDepositState;
					continue;
				}
				QuestCompletion completion = GetCompletion(firstDepositState, (QuestCompletion c) => c.ByFirstDeposit != null);
				if (completion != null && completion.ByFirstDeposit.ShowOnLogin)
				{
					return firstDepositState;
				}
			}
			return questState;
		}

		/// <summary>
		/// States are tried in weight order and, within each, items in list order, so the first
		/// state's match wins; a state with no resolvable bonuses ends the search with null.
		/// </summary>
		public int? GetFirstDepositIntersectionItem(List<int> blackMarketItems)
		{
			if (blackMarketItems.IsNullOrEmpty())
			{
				return null;
			}
			List<QuestState> firstDepositStates = GetFirstDepositStates();
			if (firstDepositStates.IsNullOrEmpty())
			{
				return null;
			}
			foreach (QuestState state in firstDepositStates)
			{
				UserPrize bonuses = GetBonuses(state);
				if (bonuses == null)
				{
					return null;
				}
				foreach (int blackMarketItem in blackMarketItems)
				{
					if (bonuses.ContainBlackMarketItem(blackMarketItem))
					{
						return blackMarketItem;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same search for a single item; returns that item when any first-deposit state's bonuses
		/// contain it.
		/// </summary>
		public int? GetFirstDepositIntersectionItem(int blackMarketItem)
		{
			List<QuestState> firstDepositStates = GetFirstDepositStates();
			if (firstDepositStates.IsNullOrEmpty())
			{
				return null;
			}
			foreach (QuestState state in firstDepositStates)
			{
				UserPrize bonuses = GetBonuses(state);
				if (bonuses == null)
				{
					return null;
				}
				if (bonuses.ContainBlackMarketItem(blackMarketItem))
				{
					return blackMarketItem;
				}
			}
			return null;
		}

		public bool HasCompletedAchievement(int typeId)
		{
			if (QuestData == null || QuestData.FluentData == null)
			{
				return false;
			}
			List<int> completedQuestIds = QuestData.FluentData.CompletedQuestIds;
			if (completedQuestIds == null)
			{
				return false;
			}
			// The type id is mapped to a fluent quest id by subtracting 200000; for example 200015
			// checks completed quest 15.
			int questId = typeId - 200000;
			return completedQuestIds.Contains(questId);
		}

		/// <summary>
		/// Picks the lowest-weight achievement for each listed stats type in a fixed order, the two
		/// daily types only when daily data exists, then appends the remaining states. A remaining
		/// state is dropped when its stats type matches one already picked; states without a stats
		/// type are always appended.
		/// </summary>
		public List<QuestState> GetSortedAchievementQuests()
		{
			List<QuestState> states = GetQuests(QuestCategoryId.Achievement).ToList();
			List<QuestState> result = new List<QuestState>();
			Add(result, GetMinLevelAchievement(states, StatsTypeId.RatingTop10));
			Add(result, (DailyQuestData != null) ? GetMinLevelAchievement(states, StatsTypeId.DailyQuestCompleted) : null);
			Add(result, (DailyQuestData != null) ? GetMinLevelAchievement(states, StatsTypeId.AllianceDailyQuestCompleted) : null);
			Add(result, GetMinLevelAchievement(states, StatsTypeId.CaravansSent));
			Add(result, GetMinLevelAchievement(states, StatsTypeId.ResourcesMining));
			Add(result, GetMinLevelAchievement(states, StatsTypeId.MoneyMining));
			Add(result, GetMinLevelAchievement(states, StatsTypeId.TitaniteMining));
			Add(result, GetMinLevelAchievement(states, StatsTypeId.UraniumMining));
			result.AddRange(from q in states
				where !result.Exists(delegate(QuestState rq)
				{
					StatsTypeId? pickedType = GetAchievementType(rq);
					StatsTypeId? stateType = GetAchievementType(q);
					if (!pickedType.HasValue || !stateType.HasValue)
					{
						return false;
					}
					return (pickedType != stateType) ? false : true;
				})
				select q);
			return result;
		}

		/// <summary>
		/// Reads the stats type of the first ByStats completion, or null when there is none.
		/// </summary>
		public StatsTypeId? GetAchievementType(QuestState state)
		{
			if (state.Completions == null || state.Completions.Count <= 0)
			{
				return null;
			}
			QuestCompletion questCompletion = state.Completions.Find((QuestCompletion c) => c.ByStats != null);
			if (questCompletion == null)
			{
				return null;
			}
			return questCompletion.ByStats.StatsTypeId;
		}

		private bool CheckAchievementType(QuestState state, StatsTypeId typeId)
		{
			StatsTypeId? achievementType = GetAchievementType(state);
			if (!achievementType.HasValue)
			{
				return false;
			}
			return achievementType == typeId;
		}

		/// <summary>
		/// Keeps the lowest-weight matching state; on equal weight the earlier one stays. Every
		/// matching state's quest must be in Quests, as Weight is read without a null check.
		/// </summary>
		private QuestState GetMinLevelAchievement(IEnumerable<QuestState> states, StatsTypeId typeId)
		{
			IEnumerable<QuestState> matchingStates = states.Where((QuestState q) => CheckAchievementType(q, typeId));
			QuestState questState = null;
			foreach (QuestState candidate in matchingStates)
			{
				if (questState == null)
				{
					questState = candidate;
					continue;
				}
				Quest quest = this[questState.QuestId];
				Quest candidateQuest = this[candidate.QuestId];
				if (candidateQuest.Weight < quest.Weight)
				{
					questState = candidate;
				}
			}
			return questState;
		}

		/// <summary>
		/// Among recommended states picks the lowest weight; because of &lt;=, a later state with
		/// equal weight replaces the earlier one, so ties depend on dictionary order.
		/// </summary>
		public QuestState GetRecommendedQuest()
		{
			Quest quest = null;
			QuestState questState = null;
			foreach (QuestState state in QuestData.OpenedStateById.Values)
			{
				Quest candidateQuest = this[state.QuestId];
				if (candidateQuest == null || !IsRecommended(state, candidateQuest))
				{
					continue;
				}
				QuestCompletion completion = GetCompletion(state, (QuestCompletion c) => c.ByBuilding != null);
				// Only the first building completion is checked; a state whose first building goal
				// is BuildingIdIndustrialRadar at level 3 or higher is never recommended.
				if (completion != null && completion.ByBuilding.SotId == BuildingTypeId.BuildingIdIndustrialRadar && completion.ByBuilding.Level >= 3)
				{
					continue;
				}
				if (quest == null)
				{
					quest = candidateQuest;
					questState = state;
				}
				else if (candidateQuest.Weight <= quest.Weight)
				{
					quest = candidateQuest;
					questState = state;
				}
			}
			return questState;
		}

		private bool IsRecommended(QuestState questState, Quest quest)
		{
			if (questState == null || quest == null)
			{
				return false;
			}
			// Recommended means not completed, no deadline, category not ignored, prototype not
			// excluded and platform-visible.
			if (questState.StateId != QuestStateId.Completed && !questState.TimeDeadline.HasValue && !IgnoredCategories.Contains(quest.CategoryId) && !NotRecommendedPrototypes.Contains(questState.PrototypeId) && IsQuestCompatibleWithPlatform(quest))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Schedules a refresh notice at last refresh plus the delay, only when the last refresh
		/// fell on the current server UTC date and refreshes remain for the day.
		/// </summary>
		public void ScheduleQuestNotification()
		{
			if (QuestData.DailyData != null)
			{
				DateTime lastRefreshTime = QuestData.DailyData.LastRefreshTime;
				bool refreshedToday = AppModel.ServerTime.UtcNow.Date == lastRefreshTime.Date;
				double refreshDelayHours = StaticData.Current.DailyQuestData.RefreshDelayHours;
				int refreshesNumberPerDay = StaticData.Current.DailyQuestData.RefreshesNumberPerDay;
				if (refreshedToday && QuestData.DailyData.RefreshesNumber < refreshesNumberPerDay)
				{
					AppModel.LocalNotifications.ScheduleDailyQuestsRefresh(lastRefreshTime + TimeSpan.FromHours(refreshDelayHours));
				}
			}
		}
	}
}
