/*
 * Holds a user's serialized statistics. Each field is tagged with a short key through
 * JsonAttribute. Update refreshes this instance in place from a newly received one: most fields by
 * plain assignment, three lists by keyed merge through UpdatableUtils.UpdateAll. It then
 * re-reports social achievements through user.Stats and, when ForceSendPayments is true, clears
 * that flag and hands lost-payment processing to AppModel.MainThread. CalcHash folds most fields
 * into one int using the multiply-by-397-then-xor pattern.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Stats
{
    /// <summary>
    /// Update changes this object instead of replacing it, so anything holding a reference to it,
    /// such as the stats wrapper, sees new values right away.
    /// </summary>
    public class UserStatsData : IUpdatable<UserStatsData>
    {
        /// <summary>
        /// The string in each JsonAttribute is the field's short key, so changing a key string
        /// changes how the field is named in serialized form.
        /// </summary>
        [JsonAttribute("iu")] public int InvitedUsers;
        [JsonAttribute("ib")] public int InviterBonuses;
        [JsonAttribute("di")] public int LastDepositId;
        [JsonAttribute("p")] public List<Deposit> Deposits;
        [JsonAttribute("y")] public List<ThirdPartyPayment> ThirdPartyPayments;
        [JsonAttribute("h")] public List<Assets.Core.Model.Gameplay.Users.Data.SpecialOffer> SpecialOffersBought;
        [JsonAttribute("a")] public List<Assets.Core.Model.Gameplay.Achievements.Achievement> Achievements;
        [JsonAttribute("ex")] public List<Assets.Core.Model.Gameplay.Achievements.AllianceAchievementUserInfo> AllianceAchievementsExtended;
        [JsonAttribute("b")] public List<Bonus> Bonuses;
        [JsonAttribute("r")] public Assets.Core.Model.Gameplay.Common.Resources MinedResources;
        [JsonAttribute("t")] public Assets.Core.Model.Gameplay.Common.Resources TreasuresCollected;
        [JsonAttribute("rt")] public int ReachedTop10;
        [JsonAttribute("wr")] public int WonRating;
        [JsonAttribute("l")] public int LiberatedOtherSectors;
        [JsonAttribute("rs")] public long ReinforcementTroopsSent;
        [JsonAttribute("cs")] public long CaravansSent;
        [JsonAttribute("f")] public int FunctionalBuildingsFinished;
        [JsonAttribute("fu")] public int FunctionalBuildingsUpgraded;
        [JsonAttribute("d")] public int DecorBuildingsFinished;
        [JsonAttribute("db")] public int DefensiveBuildingsFinished;
        [JsonAttribute("tl")] public int TechnologiesLearned;
        [JsonAttribute("tu")] public int TechnologiesUpgraded;
        [JsonAttribute("ti")] public long InfantryTroopsBuilt;
        [JsonAttribute("ta")] public long ArmouredTroopsBuilt;
        [JsonAttribute("tr")] public long ArtilleryTroopsBuilt;
        [JsonAttribute("tv")] public long AerospaceTroopsBuilt;
        [JsonAttribute("at")] public long AttackingTroopsBuilt;
        [JsonAttribute("dt")] public long DefensiveTroopsBuilt;
        [JsonAttribute("it")] public long ReconTroopsBuilt;
        [JsonAttribute("i")] public long SuccessfulIntelligenceCount;
        [JsonAttribute("fi")] public long FriendsInvitedCount;
        /// <summary>
        /// Starts at -1 rather than 0. GetValue returns it unchanged, so the percentage computed
        /// from -1 is negative and no achievement is reported for it.
        /// </summary>
        [JsonAttribute("cm")] public int ClanMembers = -1;
        [JsonAttribute("c")] public long OwnOffersAccepted;
        [JsonAttribute("cc")] public long CyborgsCreated;
        [JsonAttribute("dc")] public long DailyQuestCompleted;
        [JsonAttribute("ac")] public long AllianceDailyQuestComoleted;
        [JsonAttribute("ec")] public long VipDailyQuestCompleted; 
        [JsonAttribute("si")] public long InvitationSent;
        [JsonAttribute("rf")] public long RegisteredFriends;
        [JsonAttribute("fr")] public long FriendsReached15;

        [JsonAttribute("j")] public long SuccessfulAttackCount;

        [JsonAttribute("o")] public List<PaymentTransaction> OpenTransactions;
        [JsonAttribute("ct")] public List<PaymentTransaction> ClosedTransactions;

        [JsonAttribute("ra")] public bool RecountedAchievements;
        [JsonAttribute("lb")] public DateTime? LastBattleDate;
        [JsonAttribute("kb")] public bool FilledUserInfo;
        [JsonAttribute("fg")] public Assets.Core.Model.Gameplay.Misc.FreeGifts.FreeGiftsInfo FreeGifts;
        [JsonAttribute("gj")] public GoldMoneyJournal GoldMoneyJournal;
        [JsonAttribute("lp")] public string LastPaymentMethod;
        [JsonAttribute("dp")] public double PurchasesDefencePower;
        [JsonAttribute("op")] public double PurchasesOffencePower;
        [JsonAttribute("fs")] public bool? ForceSendPayments;
        [JsonAttribute("pi")] public int PowderedInventoryItems;

        /// <summary>
        /// The order matters: all fields are copied before ProcessSocialAchievements runs, so any
        /// reads it makes of these fields see the new counters rather than the old ones.
        /// </summary>
        public void Update(UserEditGuard user, UserStatsData other)
        {
            InvitedUsers = other.InvitedUsers;
            InviterBonuses = other.InviterBonuses;
            LastDepositId = other.LastDepositId;
            // Lists and other reference-type fields are assigned by reference, so this instance
            // and other share the same list objects after the call.
            Deposits = other.Deposits;
            ThirdPartyPayments = other.ThirdPartyPayments;
            MinedResources = other.MinedResources;
            TreasuresCollected = other.TreasuresCollected;
            ReachedTop10 = other.ReachedTop10;
            WonRating = other.WonRating;
            LiberatedOtherSectors = other.LiberatedOtherSectors;
            ReinforcementTroopsSent = other.ReinforcementTroopsSent;
            CaravansSent = other.CaravansSent;
            FunctionalBuildingsFinished = other.FunctionalBuildingsFinished;
            FunctionalBuildingsUpgraded = other.FunctionalBuildingsUpgraded;
            DecorBuildingsFinished = other.DecorBuildingsFinished;
            DefensiveBuildingsFinished = other.DefensiveBuildingsFinished;
            TechnologiesLearned = other.TechnologiesLearned;
            TechnologiesUpgraded = other.TechnologiesUpgraded;
            InfantryTroopsBuilt = other.InfantryTroopsBuilt;
            ArmouredTroopsBuilt = other.ArmouredTroopsBuilt;
            ArtilleryTroopsBuilt = other.ArtilleryTroopsBuilt;
            AerospaceTroopsBuilt = other.AerospaceTroopsBuilt;
            AttackingTroopsBuilt = other.AttackingTroopsBuilt;
            DefensiveTroopsBuilt = other.DefensiveTroopsBuilt;
            ReconTroopsBuilt = other.ReconTroopsBuilt;
            SuccessfulIntelligenceCount = other.SuccessfulIntelligenceCount;
            FriendsInvitedCount = other.FriendsInvitedCount;
            OwnOffersAccepted = other.OwnOffersAccepted;
            CyborgsCreated = other.CyborgsCreated;
            DailyQuestCompleted = other.DailyQuestCompleted;
            AllianceDailyQuestComoleted = other.AllianceDailyQuestComoleted;
            VipDailyQuestCompleted = other.VipDailyQuestCompleted;
            RecountedAchievements = other.RecountedAchievements;
            ClanMembers = other.ClanMembers;
            LastBattleDate = other.LastBattleDate;
            FilledUserInfo = other.FilledUserInfo;
            FreeGifts = other.FreeGifts;
            GoldMoneyJournal = other.GoldMoneyJournal;
            LastPaymentMethod = other.LastPaymentMethod;
            PurchasesDefencePower = other.PurchasesDefencePower;
            PurchasesOffencePower = other.PurchasesOffencePower;
            ForceSendPayments = other.ForceSendPayments;
            // Keyed merges: special offers match on TypeId, achievements on TypeId together with
            // Level, and alliance achievements on TypeId alone. Two entries differing only by
            // Level are therefore treated as separate achievements.
            UpdatableUtils.UpdateAll(user, ref SpecialOffersBought, other.SpecialOffersBought, (t, o) => t.TypeId == o.TypeId, null, null);
            UpdatableUtils.UpdateAll(user, ref Achievements, other.Achievements, (t, o) => t.TypeId == o.TypeId && t.Level == o.Level, null, null);
            UpdatableUtils.UpdateAll(user, ref AllianceAchievementsExtended, other.AllianceAchievementsExtended, (t, o) => t.TypeId == o.TypeId, null, null);
            Bonuses = other.Bonuses;
            // Reports progress to the social platforms on every update, using the counters just
            // copied.
            user.Stats.ProcessSocialAchievements();
            // This acts as a one-shot trigger. The flag copied from other is cleared locally
            // before the work is queued, so it does not stay set on this instance.
            if (ForceSendPayments.HasValue && ForceSendPayments.Value)
            {
                ForceSendPayments = null;
                AppModel.MainThread.DispatchOrEnqueue("UserStatsData_Update.ForceProcessPayments", () => AppModel.Payments.ProcessLost());
            }
        }

        /// <summary>
        /// Starts from InvitedUsers, then for each field computes h = (h * 397) ^ value, since *
        /// binds tighter than ^. Example: h = 2 and next value 3 give 794 ^ 3 = 793. The int
        /// arithmetic wraps on overflow in an unchecked context. Reordering the lines changes the
        /// result.
        /// </summary>
        public int CalcHash()
        {
            var h = InvitedUsers;
            h = h * 397 ^ InviterBonuses;
            h = h * 397 ^ LastDepositId;
            h = h * 397 ^ ReachedTop10;
            h = h * 397 ^ WonRating;
            h = h * 397 ^ LiberatedOtherSectors;
            // A long field contributes through its GetHashCode so it fits into the int
            // accumulator.
            h = h * 397 ^ ReinforcementTroopsSent.GetHashCode();
            h = h * 397 ^ FunctionalBuildingsFinished;
            h = h * 397 ^ FunctionalBuildingsUpgraded;
            h = h * 397 ^ DecorBuildingsFinished;
            h = h * 397 ^ DefensiveBuildingsFinished;
            h = h * 397 ^ TechnologiesLearned;
            h = h * 397 ^ TechnologiesUpgraded;
            h = h * 397 ^ ClanMembers;
            h = h * 397 ^ InfantryTroopsBuilt.GetHashCode();
            h = h * 397 ^ ArmouredTroopsBuilt.GetHashCode();
            h = h * 397 ^ ArtilleryTroopsBuilt.GetHashCode();
            h = h * 397 ^ AerospaceTroopsBuilt.GetHashCode();
            h = h * 397 ^ AttackingTroopsBuilt.GetHashCode();
            h = h * 397 ^ DefensiveTroopsBuilt.GetHashCode();
            h = h * 397 ^ ReconTroopsBuilt.GetHashCode();
            h = h * 397 ^ SuccessfulIntelligenceCount.GetHashCode();
            h = h * 397 ^ FriendsInvitedCount.GetHashCode();
            h = h * 397 ^ OwnOffersAccepted.GetHashCode();
            h = h * 397 ^ CyborgsCreated.GetHashCode();
            h = h * 397 ^ RecountedAchievements.GetHashCode();
            // A null nullable DateTime hashes to 0.
            h = h * 397 ^ LastBattleDate.GetHashCode();
            h = h * 397 ^ DailyQuestCompleted.GetHashCode();
            h = h * 397 ^ AllianceDailyQuestComoleted.GetHashCode();
            h = h * 397 ^ VipDailyQuestCompleted.GetHashCode();
            h = h * 397 ^ CaravansSent.GetHashCode();
            h = h * 397 ^ FilledUserInfo.GetHashCode();
            h = h * 397 ^ PurchasesDefencePower.GetHashCode();
            h = h * 397 ^ PurchasesOffencePower.GetHashCode();
            // List<T> does not override GetHashCode, so Deposits and ThirdPartyPayments contribute
            // by reference identity. Assigning a new list with equal contents still changes the
            // hash.
            h = h * 397 ^ (Deposits == null ? 0 : Deposits.GetHashCode());
            h = h * 397 ^ (ThirdPartyPayments == null ? 0 : ThirdPartyPayments.GetHashCode());
            h = h * 397 ^ (FreeGifts == null ? 0 : FreeGifts.GetHashCode());
            h = h * 397 ^ (GoldMoneyJournal == null ? 0 : GoldMoneyJournal.GetHashCode());
            h = h * 397 ^ (LastPaymentMethod == null ? 0 : LastPaymentMethod.GetHashCode());
            h = h * 397 ^ (MinedResources == null ? 0 : MinedResources.GetHashCode());
            h = h * 397 ^ (TreasuresCollected == null ? 0 : TreasuresCollected.GetHashCode());
            // These lists are hashed element by element through CalcHash, so their contents, not
            // their identity, affect the result.
            h = h * 397 ^ (SpecialOffersBought == null ? 0 : SpecialOffersBought.CalcHash(o => o.CalcHash()));
            // A null flag contributes 0. After Update clears the flag, it contributes 0 again.
            h = h * 397 ^ (!ForceSendPayments.HasValue ? 0 : ForceSendPayments.GetHashCode());
            h = h * 397 ^ (Achievements == null ? 0 : Achievements.CalcHash(o => o.CalcHash()));
            h = h * 397 ^ (AllianceAchievementsExtended == null ? 0 : AllianceAchievementsExtended.CalcHash(o => o.CalcHash()));
            h = h * 397 ^ (Bonuses == null ? 0 : Bonuses.CalcHash());
            return h;
        }
    }
}
