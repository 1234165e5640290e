/*
 * Holds a user's quest bookkeeping, made of opened quest states plus per-feature records for
 * gifts, mines, discounts, fluent, daily, first-deposit and wizard quests, and merges a newer copy
 * into the live one. Opened states are serialized as the OpenedStates list. Cache must run before
 * the states can be used: it builds OpenedStateById and drops the list. Update replaces the
 * feature records outright and caches the incoming copy. It then merges states by id through
 * UpdatableUtils.UpdateAll, whose callbacks raise aggressive-quest and gift-discount change
 * events, and finally refilters and recaches the quests model. CalcHash reduces the whole
 * structure to one int.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Json;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public class UserQuestData : IUpdatable<UserQuestData>
    {
        /// <summary>
        /// First-deposit quests occupy the inclusive prototype id range 60000 to 69999; all
        /// aggressive quest ids in FirstDepositeQuestId, 61500 through 61516, fall inside it.
        /// </summary>
        private const int MinFirstDepositPrototypeId = FirstDepositeQuestId.MinPrototypeId;
        private const int MaxFirstDepositPrototypeId = FirstDepositeQuestId.MinPrototypeId + 9999;

        [JsonAttribute("n")]
        public int LastQuestId;

        /// <summary>
        /// Serialized form only: Cache converts it and then sets it to null.
        /// </summary>
        [JsonAttribute("q")]
        [Obsolete("Use OpenedStateById")]
        public List<QuestState> OpenedStates;

        [JsonAttribute("g")]
        public UserQuestDataGift GiftData;

        [JsonAttribute("z")]
        public UserQuestDataMines MinesData;

        [JsonAttribute("e")]
        public UserQuestDataDiscount DiscountData;

        [JsonAttribute("l")]
        public UserQuestDataFluent FluentData;

        [JsonAttribute("a")]
        public UserQuestDataDaily DailyData;

        [JsonAttribute("s")]
        public UserQuestDataFirstDeposit FirstDepositData;

        [JsonAttribute("k")]
        public UserQuestDataWizard WizardData;

        /// <summary>
        /// Not serialized; filled by Cache and keyed by each state's QuestId.
        /// </summary>
        [JsonSkip]
        public Dictionary<int, QuestState> OpenedStateById;

        /// <summary>
        /// ToDictionary throws ArgumentException if two states share a QuestId and
        /// ArgumentNullException if the list is null, so a second Cache on the same instance fails
        /// because the first one nulled the list.
        /// </summary>
        public void Cache()
        {
            OpenedStateById = OpenedStates.ToDictionary(q => q.QuestId);
            OpenedStates = null;
        }

        public void Update(UserEditGuard user, UserQuestData other)
        {
            // Feature records are taken over by reference from other, not merged field by field.
            LastQuestId = other.LastQuestId;
            DiscountData = other.DiscountData;
            FluentData = other.FluentData;
            DailyData = other.DailyData;
            FirstDepositData = other.FirstDepositData;
            WizardData = other.WizardData;
            GiftData = other.GiftData;
            MinesData = other.MinesData;
            // UpdateAll reads other.OpenedStateById, which exists only after other has been
            // cached.
            other.Cache();
            // Both callbacks do the same checks. A state whose PrototypeId lies in the
            // first-deposit range signals AggressiveStatesChanged, and a state whose quest is in
            // the GiftDiscount category signals DiscountStatesChanged; a single state can signal
            // both. E.g. prototype 61503 signals aggressive, 70000 does not.
            UpdatableUtils.UpdateAll(user, ref OpenedStateById, other.OpenedStateById,
                (u, key, state) =>
                {
                    if (state.PrototypeId >= MinFirstDepositPrototypeId &&
                        state.PrototypeId <= MaxFirstDepositPrototypeId)
                    {
                        u.Quests.AggressiveStatesChanged.Enqueue();
                    }

                    // The null check keeps states whose quest id has no definition from raising
                    // discount events.
                    var quest = u.Quests[state.QuestId];
                    if (quest != null && quest.CategoryId == QuestCategoryId.GiftDiscount)
                    {
                        u.Quests.DiscountStatesChanged.Enqueue();
                    }
                },
                (u, key, state) =>
                {
                    if (state.PrototypeId >= MinFirstDepositPrototypeId &&
                        state.PrototypeId <= MaxFirstDepositPrototypeId)
                    {
                        u.Quests.AggressiveStatesChanged.Enqueue();
                    }
                    
                    var quest = u.Quests[state.QuestId];
                    if (quest != null && quest.CategoryId == QuestCategoryId.GiftDiscount)
                    {
                        u.Quests.DiscountStatesChanged.Enqueue();
                    }
                },
                null);

            //Note: dont use enqueue
            user.Quests.Filter();
            user.Quests.CacheStates();

            // Enqueued once per Update, after all states are merged, filtered and recached, even
            // when no state changed.
            user.Quests.StatesChanged.Enqueue();
        }

        /// <summary>
        /// LastQuestId seeds the hash, and opened states enter through each QuestState.CalcHash.
        /// Feature records use their own GetHashCode, which none of the record classes shown
        /// override, so a replaced record with the same content still changes the hash.
        /// </summary>
        public int CalcHash()
        {
            var hash = LastQuestId;
            hash = (hash * 397) ^ (DiscountData == null ? 0 : DiscountData.GetHashCode());
            hash = (hash * 397) ^ (FluentData == null ? 0 : FluentData.GetHashCode());
            hash = (hash * 397) ^ (DailyData == null ? 0 : DailyData.GetHashCode());
            hash = (hash * 397) ^ (FirstDepositData == null ? 0 : FirstDepositData.GetHashCode());
            hash = (hash * 397) ^ (WizardData == null ? 0 : WizardData.GetHashCode());
            hash = (hash * 397) ^ (GiftData == null ? 0 : GiftData.GetHashCode());
            hash = (hash * 397) ^ (MinesData == null ? 0 : MinesData.GetHashCode());
            hash = (hash * 397) ^ (OpenedStateById == null ? 0 : UpdatableUtils.CalcHash(OpenedStateById, (KeyValuePair<int, QuestState> o) => o.Value.CalcHash()));
            return hash;
        }
    }

    /// <summary>
    /// Daily quest counters: last refresh time, number of refreshes and number of black-market
    /// daily resets used.
    /// </summary>
    public class UserQuestDataDaily
    {
        [JsonAttribute("r")]
        public DateTime LastRefreshTime;

        [JsonAttribute("n")]
        public int RefreshesNumber;

        [JsonAttribute("z")]
        public int UsedBlackMarketItemResetDailyCount;
    }

    /// <summary>
    /// Maps a quest prototype id to an int count of discounts left.
    /// </summary>
    public class UserQuestDataDiscount
    {
        [JsonAttribute("d")]
        public Dictionary<int,int> DiscountsLeftByPrototypeId;
    }

    /// <summary>
    /// First-deposit bookkeeping: completed quest ids, the time for the next aggressive deposit
    /// quest, times the first quest was given in groups 1 and 2, the last group and prototype
    /// given, and a deposit counter.
    /// </summary>
    public class UserQuestDataFirstDeposit
    {
        [JsonAttribute("c")]
        public List<int> CompletedQuestIds;

        [JsonAttribute("d")]
        public DateTime? NextAggressiveDepositQuestTime;

        [JsonAttribute("f")]
        public DateTime? FirstQuestGivenInGroup1Time;

        [JsonAttribute("s")]
        public DateTime? FirstQuestGivenInGroup2Time;

        [JsonAttribute("g")]
        public int LastGroupId;

        [JsonAttribute("l")]
        public int LastGivenPrototypeId;

        [JsonAttribute("n")]
        public int CurrentDepositCount;
    }

    public class UserQuestDataFluent
    {
        [JsonAttribute("c")]
        public List<int> CompletedQuestIds;
    }

    public class UserQuestDataGift
    {
        [JsonAttribute("p")]
        public List<int> ProcessedPrototypeIds;

        [JsonAttribute("g")]
        public List<int> ProcessedGiftIds;
    }

    /// <summary>
    /// Mines bookkeeping: the last completion times for mines, defend and fight-off, plus the last
    /// completed mine prototypes and resource type, which is nullable.
    /// </summary>
    public class UserQuestDataMines
    {
        [JsonAttribute("t")]
        public DateTime LastCompletedTime;

        [JsonAttribute("c")]
        public List<int> LastMinesCompletedPrototypeIds;

        [JsonAttribute("r")]
        public ResourceTypeId? LastCompletedResourceTypeId;

        [JsonAttribute("d")]
        public DateTime LastDefendCompletedTime;

        [JsonAttribute("f")]
        public DateTime LastFightOffCompletedTime;
    }

    /// <summary>
    /// This is the only record here with an initializer, so CompletedWizards is an empty list, not
    /// null, when an instance is created in code.
    /// </summary>
    public class UserQuestDataWizard
    {
        [JsonAttribute("l")]
        public List<int> CompletedWizards = new List<int>();
    }

}
