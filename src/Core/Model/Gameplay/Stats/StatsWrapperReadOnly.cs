/*
 * Exposes a user's stored statistics, sign-in times, free gifts and achievements as read-only
 * queries over three data objects captured from the user once, at construction. GetValue maps each
 * statistic kind to one counter. ProcessSocialAchievements uses it to turn progress toward every
 * configured level into a percentage from 1 to 100, which it reports to Google Play and Game
 * Center. Other helpers decide whether a gift request is within the bonus window, halve an expired
 * gift, count remaining daily acceptances and sum alliance achievement bonuses looked up in static
 * data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Misc.FreeGifts;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Stats
{
    /// <summary>
    /// The properties read straight through the captured references, so they show whatever those
    /// same data instances hold at the time of the call, including changes made to them in place
    /// later.
    /// </summary>
    public abstract class StatsWrapperReadOnly
    {
        /// <summary>
        /// Daily cap used by GetAvailableGiftsQuantity: remaining gifts are this value minus the
        /// number accepted today.
        /// </summary>
        public const int MaxGiftsPerDayToAccept = 10;

        protected readonly UserGameData GameData;
        protected readonly UserCommonData CommonData;
        protected readonly UserStatsData StatsData;

        public UserEvent OnFreeGiftsChanged = new UserEvent("StatsWrapper.OnFreeGiftsChanged");
        public UserEvent OnFreeGiftRecipientsChanged = new UserEvent("StatsWrapper.OnFreeGiftRecipientsChanged");
        public UserEvent OnAchievementsChanged = new UserEvent("StatsWrapper.OnAchievementsChanged");
        
        protected StatsWrapperReadOnly(User user)
        {
            // Only the references are stored here; later reads never go back to the user object.
            GameData = user.GameData.MustBeUpdatable();
            CommonData = user.GameData.CommonData.MustBeUpdatable();
            StatsData = user.GameData.StatsData.MustBeUpdatable();
        }

        /// <summary>
        /// A gift request counts as a bonus request while it is at most this old, measured against
        /// GameData.NormalizationTime.
        /// </summary>
        public static readonly TimeSpan BonusPeriod = TimeSpan.FromHours(3.0);

        public bool IsFirstSignInToday
        {
            // False when there is no previous sign-in. Otherwise it compares calendar dates only:
            // a previous sign-in at 23:50 and a current one at 00:10 the next day gives true.
            get { return LastSignInTimePrev != null && LastSignInTimePrev.Value.Date != LastSignInTime.Date; }
        }

        public bool IsFirstSignInEver
        {
            // Exact timestamp equality, so this holds only while the last sign-in time is still
            // the registration moment itself.
            get { return LastSignInTime.Equals(CommonData.RegistrationTime); }
        }
        
        public DateTime LastSignInTime
        {
            get { return CommonData.LastSignInTime; }
        }
        
        public DateTime? LastSignInTimePrev
        {
            get { return CommonData.LastSignInTimePrev; }
        }

        public DateTime RegistratinTime
        {
            get { return CommonData.RegistrationTime; }
        }

        public IEnumerable<AllianceAchievementUserInfo> AllianceAchievements
        {
            // A null list yields an empty sequence, unlike Deposits below, which yields null.
            get { return StatsData.AllianceAchievementsExtended != null ? StatsData.AllianceAchievementsExtended.AsReadOnly() : Enumerable.Empty<AllianceAchievementUserInfo>(); }
        }

        public ReadOnlyCollection<Deposit> Deposits
        {
            // Callers must handle null here when no deposit list has been stored.
            get { return StatsData.Deposits == null ? null : StatsData.Deposits.AsReadOnly(); }
        }

        public IEnumerable<Achievement> Achievements
        {
            get { return StatsData.Achievements; }
        }

        public FreeGiftsInfo FreeGifts
        {
            get { return StatsData.FreeGifts; }
        }

        /// <summary>
        /// Every counter is widened to double. MinedResources and TreasuresCollected are
        /// dereferenced without a null check, so a null value throws for their cases.
        /// </summary>
        public double GetValue(StatsTypeId typeId)
        {
            switch (typeId)
            {
                case StatsTypeId.RatingTop10:
                    { return StatsData.ReachedTop10; }
                case StatsTypeId.RatingWin:
                    { return StatsData.WonRating; }
                case StatsTypeId.SectorsLiberation:
                    { return StatsData.LiberatedOtherSectors; }
                case StatsTypeId.ReinforcementsSent:
                    { return StatsData.ReinforcementTroopsSent; }
                case StatsTypeId.FunctionalBuildings:
                    { return StatsData.FunctionalBuildingsFinished; }
                case StatsTypeId.FunctionalBuildingsUpgrade:
                    { return StatsData.FunctionalBuildingsUpgraded; }
                case StatsTypeId.DecorBuildings:
                    { return StatsData.DecorBuildingsFinished; }
                case StatsTypeId.DefensiveBuildings:
                    { return StatsData.DefensiveBuildingsFinished; }
                case StatsTypeId.ResourcesMining:
                    { return StatsData.MinedResources.Capacity(); }
                case StatsTypeId.MoneyMining:
                    { return StatsData.MinedResources.Money; }
                case StatsTypeId.TitaniteMining:
                    { return StatsData.MinedResources.Titanite; }
                case StatsTypeId.UraniumMining:
                    { return StatsData.MinedResources.Uranium; }
                case StatsTypeId.TechnologiesLearning:
                    { return StatsData.TechnologiesLearned; }
                case StatsTypeId.TechnologiesUpgrading:
                    {  return StatsData.TechnologiesUpgraded; }
                case StatsTypeId.InfantryTroopsTraining:
                    { return StatsData.InfantryTroopsBuilt; }
                case StatsTypeId.ArmouredTroopsTraining:
                    { return StatsData.ArmouredTroopsBuilt; }
                case StatsTypeId.ArtilleryTroopsTraining:
                    { return StatsData.ArtilleryTroopsBuilt; }
                case StatsTypeId.AerospaceTroopsTraining:
                    { return StatsData.AerospaceTroopsBuilt; }
                case StatsTypeId.AttackingTroopsTraining:
                    { return StatsData.AttackingTroopsBuilt; }
                case StatsTypeId.DefensiveTroopsTraining:
                    { return StatsData.DefensiveTroopsBuilt; }
                case StatsTypeId.SuccessfulIntelligence:
                    { return StatsData.SuccessfulIntelligenceCount; }
                case StatsTypeId.InvitedFriends:
                    { return StatsData.FriendsInvitedCount; }
                case StatsTypeId.ClanMembers:
                    { return StatsData.ClanMembers; }
                case StatsTypeId.OwnOffersAccepted:
                    { return StatsData.OwnOffersAccepted; }
                case StatsTypeId.TitaniumTreasureBoxes:
                    { return StatsData.TreasuresCollected.Titanite; }
                case StatsTypeId.UraniumTreasureBoxes:
                    { return StatsData.TreasuresCollected.Uranium; }
                case StatsTypeId.MoneyTreasureBoxes:
                    { return StatsData.TreasuresCollected.Money; }
                case StatsTypeId.CyborgsCreated:
                    { return StatsData.CyborgsCreated; }
                case StatsTypeId.CaravansSent:
                    { return StatsData.CaravansSent;}
                case StatsTypeId.DailyQuestCompleted:
                    { return StatsData.DailyQuestCompleted; }
                case StatsTypeId.AllianceDailyQuestCompleted:
                    { return StatsData.AllianceDailyQuestComoleted; }
                case StatsTypeId.VipDailyQuestCompleted:
                    { return StatsData.VipDailyQuestCompleted; }
                case StatsTypeId.SuccessfulAttack:
                    { return StatsData.SuccessfulAttackCount; }
                default:
                {
                    // Any StatsTypeId without a case lands here, so a quest type configured with
                    // such an id makes ProcessSocialAchievements throw.
                    throw new ArgumentOutOfRangeException("typeId");
                }
            }
        }

        public void ProcessSocialAchievements()
        {
            // With no quest types configured, nothing is reported to either service.
            var socialTypes = StaticData.Current.QuestData.StatsQuestTypes;
            if (socialTypes == null)
            {
                return;
            }

            var gameCenterAchievements = new Dictionary<string, int>();
            var googlePlayAchievements = new Dictionary<string, int> ();

            foreach (var socialType in socialTypes)
            {
                // The counter is read once per type and compared against each of that type's
                // levels.
                var statsValue = GetValue(socialType.StatsId);
                foreach (var statsLevel in socialType.Levels)
                {
                    // The division is in double, so there is no integer truncation. Value 37 with
                    // required 50 gives 74. Value 120 with required 50 gives 240, which is capped
                    // to 100. Math.Round rounds halves to even, so 0.5 becomes 0.
                    var percentage = (int) Math.Min(Math.Round(statsValue/statsLevel.RequiredValue*100), 100);
                    // Levels with no progress are left out of both reports, and so is a negative
                    // counter such as ClanMembers at its default of -1.
                    if (percentage <= 0)
                    {
                        continue;
                    }

                    var gameCenterId = statsLevel.GameCenterId;
                    var googlePlayId = statsLevel.GooglePlayId;

                    if (!string.IsNullOrEmpty(gameCenterId))
                    {
                        // Dictionary.Add throws on a duplicate key, so each platform id must
                        // appear on only one level across all quest types.
                        gameCenterAchievements.Add(gameCenterId, percentage);
                    }
                    if (!string.IsNullOrEmpty(googlePlayId))
                    {
                        googlePlayAchievements.Add(googlePlayId, percentage);
                    }
                }
            }

            // Both dictionaries are passed even when empty.
            AppModel.Social.GooglePlay.ReportAchievement(googlePlayAchievements);
            AppModel.Social.GameCenter.ReportAchievement(gameCenterAchievements);
        }

        /// <summary>
        /// Null, empty and unparsable strings are never bonus requests. The parse uses the current
        /// culture, and ToUniversalTime treats a parsed time of unspecified kind as local.
        /// </summary>
        public bool IsBonusGiftRequest(string requestDate)
        {
            if (requestDate == null
                || string.IsNullOrEmpty(requestDate))
            {
                return false;
            }

            DateTime requestTime;
            var isValidDate = DateTime.TryParse(requestDate, out requestTime);

            if (!isValidDate)
            {
                return false;
            }

            // Example: NormalizationTime 12:00 and a request at 09:30 UTC differ by 2.5 hours,
            // which is within 3 hours, so the result is true.
            return GameData.NormalizationTime - requestTime.ToUniversalTime() <= BonusPeriod;        
        }

        /// <summary>
        /// Keeps half of the money, uranium and titanite, each rounded half-to-even: 101 becomes
        /// 50.5 and rounds to 50, 103 becomes 51.5 and rounds to 52. The other constructor
        /// arguments are zero.
        /// </summary>
        public Resources RecalculateExpiredGift(FreeGift gift)
        {
            return new Resources(0d, Math.Round(gift.Resources.Money / 2), Math.Round(gift.Resources.Uranium / 2),
                Math.Round(gift.Resources.Titanite / 2), 0, 0, 0);
        }

        public int GetAvailableGiftsQuantity()
        {
            // Returns 0 when there is no gift info or no pending gift. Otherwise it returns the
            // cap minus the number accepted today, so 4 accepted gives 6.
            return FreeGifts == null || FreeGifts.Gifts.Count == 0
                ? 0
                : MaxGiftsPerDayToAccept - FreeGifts.AcceptedToday;
        }

        /// <summary>
        /// Adds the caller-selected bonus value for each alliance achievement whose active level is
        /// above 0 and whose type exists in static data. Null or zero levels and unknown types are
        /// skipped. Two active levels whose selected values are 0.1 and 0.05 sum to 0.15.
        /// </summary>
        public double GetAchievementBonusSum(Func<AlianceAchievementBonusInfo, double> func)
        {
            if (StatsData.AllianceAchievementsExtended == null)
                return 0;

            var sum = 0.0;
            foreach (var achievementUser in StatsData.AllianceAchievementsExtended)
            {
                var achievementType = StaticData.Current.AllianceData.GetAchievementType(achievementUser.TypeId);
                if (achievementUser.ActiveLevel != null && (achievementUser.ActiveLevel > 0 && achievementType != null))
                {
                    // Extension method called in static form. It resolves the level entry whose
                    // bonus info is passed to func.
                    var levelInfo = LeveledTypeInfoExtensions.GetLevelInfo(achievementType, achievementUser.ActiveLevel.Value);
                    sum += func(levelInfo.BonusInfo);
                }
            }
            return sum;
        }
    }
}
