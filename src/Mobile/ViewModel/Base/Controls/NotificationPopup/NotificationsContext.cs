/*
 * Turns the head of the user's notification queue into popup view state. Refresh runs off the
 * queue's NotificationAdded subscription and peeks the head. When that head differs from the one
 * already shown, it sets DisplayMode and raises OnNotificationAdded. The view then calls
 * PeekNotification or DequeueNotification, which bind the notification through ShowNotification.
 * ShowNotification records _currentNotification, sets ContentTypeId and the click flags, and fills
 * either QuestReward or NotificationInfo. QuestRewardNotificationContext builds the reward trophy
 * list and description for each notification type, and OnClick acts on the shown notification and
 * raises OnClose.
 */
using System;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.NotificationPopup
{
    public class NotificationsContext : RefreshableContext
    {
        /// <summary>
        /// Type of the last new head seen by Refresh. It is set there, not in ShowNotification, so
        /// it can run ahead of what is actually bound.
        /// </summary>
        public UiNotificationTypeId CurrentNotificationTypeId;

        public readonly QuestRewardNotificationContext QuestReward = new QuestRewardNotificationContext();

        public readonly NotificationInfoContext NotificationInfo = new NotificationInfoContext();

        /// <summary>
        /// Holds the NotificationHelper.NotificationContentType as an int, which tells the view
        /// whether QuestReward or NotificationInfo holds the current data.
        /// </summary>
        public readonly IntProperty ContentTypeId = new IntProperty();
        /// <summary>
        /// True when NotificationHelper reports the type as clickable. IsClickableQuest is true
        /// only for QuestCompleted.
        /// </summary>
        public readonly BoolProperty IsClickable = new BoolProperty();
        public readonly BoolProperty IsClickableQuest = new BoolProperty();

        /// <summary>
        /// Notification last bound by ShowNotification. It is compared by reference to skip repeat
        /// work, and OnClick acts on it.
        /// </summary>
        private Notification _currentNotification;

        /// <summary>
        /// Raised by OnClick with true after the notification's click action has run.
        /// </summary>
        public event Action<bool> OnClose;

        /// <summary>
        /// Raised by Refresh when the queue head differs from _currentNotification. DisplayMode is
        /// already set when it fires.
        /// </summary>
        public event Action OnNotificationAdded;

        public NotificationDisplayMode DisplayMode { get; private set; }

        /// <summary>
        /// Enables the queue's NotificationAdded source so that additions to the queue can trigger
        /// Refresh.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Notifications.NotificationAdded);
        }

        /// <summary>
        /// Only peeks, so the queue is left unchanged. Because _currentNotification is not changed
        /// here, repeated refreshes keep raising the event until the view binds that head.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            var notification = user.Notifications.Peek();

            if (notification == null || notification == _currentNotification)
            {
                return;
            }

            // The mode is derived from the new head and the notification currently shown, which is
            // null before the first one is bound.
            DisplayMode = NotificationHelper.GetDisplayMode(notification, _currentNotification);
            CurrentNotificationTypeId = notification.TypeId;

            // Copied to a local so that a handler removed between the check and the call cannot
            // lead to a null invoke.
            var handler = OnNotificationAdded;
            if (handler != null) handler();
        }

        /// <summary>
        /// Binds the queue head without removing it. Returns false when there is nothing to show,
        /// and true when the head is bound or already shown.
        /// </summary>
        public bool PeekNotification()
        {
            // Returns before opening a user guard when the queue wrapper is empty.
            if (NotificationsWrapperReadOnly.Count == 0)
            {
                return false;
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return ShowNotification(user, user.Notifications.Peek());
            }
        }

        /// <summary>
        /// Removes the head from the queue and binds it, so the popup keeps showing it after it has
        /// left the queue.
        /// </summary>
        public bool DequeueNotification()
        {
            if (NotificationsWrapperReadOnly.Count == 0)
            {
                return false;
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return ShowNotification(user, user.Notifications.Dequeue());
            }
        }

        /// <summary>
        /// Empties the queue and forgets the shown notification, so the next Peek or Dequeue binds
        /// afresh even if the same object comes back.
        /// </summary>
        public void SkipAllNotifications()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                user.Notifications.Clear();
            }

            _currentNotification = null;
        }

        /// <summary>
        /// Drops the head without binding it. _currentNotification keeps its value.
        /// </summary>
        public void SkipFirstNotification()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                user.Notifications.Dequeue();
            }
        }

        /// <summary>
        /// Shared by Peek and Dequeue. Null gives false, and the same reference as the shown
        /// notification returns true without rebinding any context.
        /// </summary>
        private bool ShowNotification(UserReadGuard user, Notification notification)
        {
            if (notification == null)
            {
                return false;
            }

            if (notification == _currentNotification)
            {
                return true;
            }

            // Recorded before binding so that later calls with the same object return early.
            _currentNotification = notification;

            var contentType = NotificationHelper.GetContentType(notification.TypeId);
            ContentTypeId.Set((int)contentType);

            // Quest-reward content binds QuestReward. Every other content type binds
            // NotificationInfo. Only the context matching ContentTypeId is refreshed.
            switch (contentType)
            {
                case NotificationHelper.NotificationContentType.QuestReward:
                    QuestReward.Set(user, notification);
                    break;
                default:
                    NotificationInfo.Set(user, notification);
                    break;
            }

            IsClickable.Set(NotificationHelper.CheckIfIsClickable(notification.TypeId));
            IsClickableQuest.Set(notification.TypeId == UiNotificationTypeId.QuestCompleted);
            return true;
        }

        /// <summary>
        /// True unless the head is one of the three daily-quest-completed types and the VIP level
        /// is 7 to 10 inclusive. Example: VIP 8 with PersonalDailyQuestCompleted gives false, VIP 6
        /// or 11 gives true for any type, and an empty queue gives false.
        /// </summary>
        public static bool CheckDailyQuestCompletedDisplay()
        {
            var types = new[]
            {
                UiNotificationTypeId.AllianceDailyQuestCompleted,
                UiNotificationTypeId.PersonalDailyQuestCompleted,
                UiNotificationTypeId.VipDailyQuestCompleted,
            };

            Notification notification;
            int vipLevel;
            // The head and VIP level are read inside the guard, and the decision is made after the
            // guard is disposed.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                notification = user.Notifications.Peek();
                vipLevel = user.Vip.VipLevel;
            }

            if (notification == null)
            {
                return false;
            }

            bool displaySalesButton = vipLevel < 7 || vipLevel > 10;
            bool typeWrong = !types.Contains(notification.TypeId);

            return displaySalesButton || typeWrong;
        }

        /// <summary>
        /// Same rule as CheckDailyQuestCompletedDisplay, but for DailyQuestAwardReceived alone. VIP
        /// 9 with that type gives false, while any other type or a level outside 7 to 10 gives
        /// true.
        /// </summary>
        public static bool CheckDailyQuestAwardDisplay()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var notification = user.Notifications.Peek();
                if (notification == null)
                {
                    return false;
                }

                var vipLevel = user.Vip.VipLevel;

                bool displaySalesButton = vipLevel < 7 || vipLevel > 10;
                bool typeWrong = notification.TypeId != UiNotificationTypeId.DailyQuestAwardReceived;

                return displaySalesButton || typeWrong;
            }
        }

        /// <summary>
        /// Does nothing when nothing has been bound yet. Otherwise it runs the helper's click
        /// action for the shown notification, then raises OnClose(true).
        /// </summary>
        public void OnClick()
        {
            if (_currentNotification == null)
            {
                return;
            }

            NotificationHelper.ClickNotification(_currentNotification);

            var handler = OnClose;
            if (handler != null) handler(true);
        }
    }

    /// <summary>
    /// Reward view for quest-reward content, made of a trophy list and a description text.
    /// </summary>
    public class QuestRewardNotificationContext : SimpleContext
    {
        /// <summary>
        /// Logger named after the declaring type, which is found through reflection.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public readonly ContextList<TrophyItemMiniContext> QuestRewardsList = new ContextList<TrophyItemMiniContext>();
        public readonly StringProperty DescriptionText = new StringProperty();

        /// <summary>
        /// Chooses the prize source by notification type. Every branch except LoyalityPrizeObtained
        /// ends with DescriptionText set to the notification's Message.
        /// </summary>
        public void Set(UserReadGuard user, Notification notification)
        {
            if (notification == null)
            {
                return;
            }

            switch (notification.TypeId)
            {
                case UiNotificationTypeId.SessionChestReceived:
                {
                    QuestRewardsList.Set(user, TrophiesHelper.GetTrophyItemContexts(user, notification.Prize));
                }
                    break;
                case UiNotificationTypeId.LoyalityPrizeObtained:
                {
                    // The notification's own message serves as the format when present, otherwise
                    // a localized one does. Either is formatted with the loyalty program's current
                    // day.
                    var desc = string.IsNullOrEmpty(notification.Message)
                            ? Localizer.Instance.Localize("ui-notification-dailyLoyaltyProgramRewardReceived")
                            : notification.Message;
                    QuestRewardsList.Set(user, TrophiesHelper.GetTrophyItemContexts(user, DailyLoyaltyHelper.GetCurrentLoyaltyProgramPrize(user)));
                    DescriptionText.SetFormat(desc, user.LoyalityProgram.CurrentDay);
                    // Returns here so the formatted text is not overwritten by the raw Message
                    // below.
                    return;
                }
                case UiNotificationTypeId.ItemActivated:
                {
                    QuestRewardsList.Set(user, GetStaticBonusPrize(user, (int)notification.ObjectId));
                }
                    break;
                case UiNotificationTypeId.TournamentAwardReceived:
                {
                    QuestRewardsList.Set(user, GetTournamentReward(user, notification));
                }
                    break;
                case UiNotificationTypeId.ViralityRewardReceived:
                {
                    QuestRewardsList.Set(user, GetViralityAchievementReward(user, notification));
                }
                    break;
                case UiNotificationTypeId.AllianceAchievementBonusReceived:
                {
                    QuestRewardsList.Set(user, GetAllianceAchievementReward(user, notification));
                }
                    break;
                case UiNotificationTypeId.AllianceMissionChestReceived:
                {
                    QuestRewardsList.Set(user, GetAllianceMissionChestReward(user, notification));
                }
                    break;
                // Any type not listed is treated as a quest notification: it is cast to
                // Notification<QuestState> and its quest state is resolved for the user.
                default:
                {
                    var questNotification = (Notification<QuestState>)notification;
                    var questRef = questNotification.Object;

                    var quest = questRef.Get(user);
                    SetQuestRewardInfo(user, quest, notification.SelectedBonuses);
                }

                    break;
            }

            DescriptionText.Set(notification.Message);
        }

        /// <summary>
        /// Leaves QuestRewardsList untouched when the state, the user's quest or the prize is
        /// missing. Quests tied to a dynamic mine take their bonuses from QuestsHelper, while
        /// others get the earned bonuses computed with the selected bonus ids.
        /// </summary>
        private void SetQuestRewardInfo(UserReadGuard user, QuestState questState, System.Collections.Generic.List<int> selectableBonuses)
        {
            if (questState == null)
            {
                return;
            }

            var quest = user.Quests[questState.QuestId];
            if(quest == null)
            {
                return;
            }

            var dynamicCompletion = user.Quests.GetCompletionByDynamicMine(questState);
            var prize = dynamicCompletion == null 
                ? user.Quests.GetEarnedBonuses(quest, questState, selectableBonuses) 
                : QuestsHelper.GetDynamicMineQuestBonuses(user, questState);
            if (prize == null)
            {
                return;
            }

            var contexts = TrophiesHelper.GetTrophyItemContexts(user, prize);
            QuestRewardsList.Set(user, contexts);
        }

        /// <summary>
        /// Looks up the item's static bonus pack by id and logs a warning when it is absent.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Trophies.Parameters> GetStaticBonusPrize(UserReadGuard user, int itemId)
        {
            UserPrize userPrize;
            if (!StaticData.Current.BlackMarketData.StaticBonusPacks.TryGetValue(itemId, out userPrize))
            {
                Log.Warn("No such bonus pack");
            }

            return TrophiesHelper.GetTrophyItemContexts(user, userPrize);
        }

        /// <summary>
        /// Merges the tournament's rating bonuses with the bonuses picked from its prize scale by
        /// the notification's selected ids, then turns the result into trophy parameters. Returns
        /// null when the quest reference is null.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Trophies.Parameters> GetTournamentReward(UserReadGuard user,
            Notification notification)
        {
            var questNotification = (Notification<QuestState>)notification;
            if (questNotification == null || questNotification.Object.IsNull)
            {
                return null;
            }

            var questState = questNotification.Object.Get(user);

            var prizeScaleList = TournamentRewardHelper.GetTournamentBonusScale(user, questState);
            var ratingBonuses = TournamentRewardHelper.GetTournamentRatingBonuses(user, questState);
            var prizeScaleBonus = TournamentRewardHelper.GetSelectedTournamentBonuses(prizeScaleList, notification.SelectedBonuses);
            var result = TournamentRewardHelper.MergePrizeAndRatingBonuses(ratingBonuses, prizeScaleBonus);

            var trophyItemContexts = TrophiesHelper.GetTrophyItemContexts(user, result);
            return trophyItemContexts;
        }

        private static System.Collections.Generic.IEnumerable<Trophies.Parameters> GetViralityAchievementReward(UserReadGuard user, Notification notification)
        {
            return notification == null
                ? null
                : ViralityHelper.GetPreviousAchievementReward(user, (AchievementTypeId)notification.ObjectId);
        }

        /// <summary>
        /// Finds the user's achievement of the notification's alliance type and its static
        /// definition, and returns null if either is absent.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Trophies.Parameters> GetAllianceAchievementReward(UserReadGuard user, Notification notification)
        {
            if (notification == null)
            {
                return null;
            }

            var typeId = notification.AllianceAchievementTypeId;
            var achievement = user.Stats.AllianceAchievements.FirstOrDefault(a => a.TypeId == typeId);
            if (achievement == null)
            {
                return null;
            }

            var type = StaticData.Current.AllianceData.GetAchievementType(notification.AllianceAchievementTypeId);
            if (type == null)
            {
                return null;
            }

            // Keeps the highest level index whose bonus is applied and whose static level carries
            // a user bonus. Since the maximum starts at 0, only indexes above 0 qualify. Example:
            // applied levels 1 and 3 with bonuses and an unapplied level 2 give level 3's bonus.
            int maxLevelIndex = 0;

            AlianceAchievementBonusInfo bonusInfo = null;

            foreach (var kvp in achievement.LevelsInfo)
            {
                var levelIndex = kvp.Key;
                var levelInfo = kvp.Value;

                if (levelInfo.BonusState != AllianceAchievementBonusState.Applied)
                {
                    continue;
                }

                var staticLevelInfo = type.GetLevelInfo(levelIndex);
                if (!staticLevelInfo.BonusInfo.HasUserBonus())
                {
                    continue;
                }

                if (levelIndex <= maxLevelIndex)
                {
                    continue;
                }

                maxLevelIndex = levelIndex;
                bonusInfo = staticLevelInfo.BonusInfo;
            }

            // bonusInfo is still null here when no level qualified.
            return TrophiesHelper.GetTrophyItemContexts(user, bonusInfo);
        }

        /// <summary>
        /// Unlike GetStaticBonusPrize, this reads the pack with the indexer rather than
        /// TryGetValue. The maker flag asks for alliance rewards to be left out of the list.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Trophies.Parameters> GetAllianceMissionChestReward(UserReadGuard user, Notification notification)
        {
            if (notification == null)
            {
                return null;
            }

            var pack = StaticData.Current.BlackMarketData.StaticBonusPacks[(int)notification.ObjectId];
            return TrophiesHelper.GetTrophyItemContexts(user, pack, new TrophiesHelper.MakerParams
                {
                    DoNotShowAllianceReward = true
                });
        }
    }
}
