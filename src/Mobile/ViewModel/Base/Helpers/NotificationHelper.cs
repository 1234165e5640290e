/*
 * Maps UI notification type ids to how the notification popup shows them and what a tap does.
 * Static lookup arrays and switch statements decide whether a type is clickable, whether a newer
 * notification may interrupt the one on screen, and which description icon, content layout and
 * header icon it gets. Typed getters pull the reference a notification carries by testing it
 * against Notification<T> for one T. ClickNotification is the tap entry point: it picks a form for
 * each type and opens it. Where it needs user data, it reads that inside a read guard that is
 * closed before the form opens.
 */
using System;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using static Assets.Mobile.ViewModel.Base.Controls.NotificationPopup.NotificationInfoContext;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Forms.DailyQuests;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.SideMissions;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Base.Forms.Quests;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    /// <summary>
    /// All members are static and there is no mutable state; the arrays below are built once, when
    /// the type is initialized.
    /// </summary>
    public static class NotificationHelper
    {
        #region NotificationDisplayState

        /// <summary>
        /// Public set of the two display states, Opening and Display. The readonly modifier fixes
        /// only the array reference, not its elements.
        /// </summary>
        public static readonly NotificationDisplayState[] DisplayStatesForInterruption
            = new[]
            {
                NotificationDisplayState.Opening,
                NotificationDisplayState.Display
            };

        #endregion

        #region NotificationTypeId
        /// <summary>
        /// Types for which GetDisplayMode lets a new notification interrupt the current one. This
        /// applies only when both notifications share the same type, for example a
        /// QuestAwardReceived arriving while another QuestAwardReceived is shown.
        /// </summary>
        private static readonly UiNotificationTypeId[] InterruptionAllowedNotifications
            = new[] {UiNotificationTypeId.QuestAwardReceived,
                          UiNotificationTypeId.AllianceDailyQuestCompleted};
        #endregion


        #region Description Icons
        /// <summary>
        /// Types that CheckIfIsClickable reports as clickable. Each entry has a matching case in
        /// ClickNotification. An entry added here without a case there gives a notification that
        /// reports itself clickable but does nothing when tapped, because that switch has no
        /// default branch.
        /// </summary>
        private static readonly UiNotificationTypeId[] ClickableNotifications =
            new[]
                {

                    UiNotificationTypeId.ReinforcementWasSentToMe,
                    UiNotificationTypeId.AttackWasSentToMe,

                   //Reinforcement
                    UiNotificationTypeId.ReinforcementArrivedToMe,
                    
                    //Atack
                    UiNotificationTypeId.BattleUnitArrivedToMe,
                    UiNotificationTypeId.BattleUnitArrived,
                    
                    //Intelligence
                    UiNotificationTypeId.IntelligenceUnitArrivedToUser,
                    UiNotificationTypeId.IntelligenceUnitArrived,

                    UiNotificationTypeId.MorganaAttacksEmitter,
                    UiNotificationTypeId.PlayerAttacksEmitter,
                    UiNotificationTypeId.TradingUnitArrived, 
                    UiNotificationTypeId.TradingUnitArrivedToMe,

                    //Quest
                    UiNotificationTypeId.QuestCompleted,
                    // New daily quests
                    UiNotificationTypeId.PersonalDailyQuestCompleted,
                    UiNotificationTypeId.AllianceDailyQuestCompleted,
                    UiNotificationTypeId.VipDailyQuestCompleted,

                    UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation,

                    UiNotificationTypeId.StaticBonusItemReceived,
                };

        /// <summary>
        /// Members use implicit numbering from 0 in declaration order, so inserting or reordering a
        /// member changes the numeric value of every member after it.
        /// </summary>
        public enum DescriptionIcon
        {
            Resources,
            BattleArrived,
            Reinforcement,
            Attack,
            NickChanged,
            ItemActivated,
            UnitReturnedBack,
            Bunker,
            Antigen,
            Morgana,
            GoldMoney,
            Intelligence,
            TroopsResurected,
            TroopsMutatated,
            TroopsReturnedFromBunker,
            Alliance,
            GlobalMission,
            RaidSideMission,
            AllianceBuildingHelp,
            AllianceHelp
        }

        #endregion

        #region ContentType

        /// <summary>
        /// Popup layout chosen by GetContentType: QuestReward for reward-carrying types,
        /// VariaNotificationInfo for all others.
        /// </summary>
        public enum NotificationContentType
        {
            QuestReward,
            VariaNotificationInfo
        }

        #endregion

        /// <summary>
        /// Linear scan of ClickableNotifications. It returns true at the first match and false for
        /// any type not listed, such as QuestAwardReceived. The list is short, so the scan costs
        /// little per call.
        /// </summary>
        public static bool CheckIfIsClickable(UiNotificationTypeId notificationTypeId)
        {
            for (int i = 0; i < ClickableNotifications.Length; i++)
            {
                if (ClickableNotifications[i] == notificationTypeId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns InterruptionAllowed only when both notifications are non-null, share a type, and
        /// that type is in InterruptionAllowedNotifications. A new AllianceDailyQuestCompleted over
        /// a shown AllianceDailyQuestCompleted is allowed. The same new notification over a shown
        /// QuestAwardReceived is forbidden because the types differ. A null on either side is
        /// forbidden.
        /// </summary>
        public static NotificationDisplayMode GetDisplayMode(Notification newNotification, Notification notification)
        {
            if (newNotification == null || notification == null) return NotificationDisplayMode.InterruptionForbidden;

            // Only the new notification's type is looked up in the list; once the types are known
            // to be equal, that check covers both.
            if (newNotification.TypeId == notification.TypeId && InterruptionAllowedNotifications.Contains(newNotification.TypeId))
            {
                return NotificationDisplayMode.InterruptionAllowed;
            }

            return NotificationDisplayMode.InterruptionForbidden;
        }

        public static DescriptionIcon GetDescriptionIconIndex(UiNotificationTypeId notificationTypeId)
        {
            // Resources also serves as the fallback. Any type without a case, for example
            // QuestCompleted or AllianceDailyQuestCompleted, keeps this value through the empty
            // default branch.
            DescriptionIcon descriptionIconIndex = DescriptionIcon.Resources;

            switch (notificationTypeId)
            {
                // Trading and resource transfers are mapped to Resources explicitly, which is the
                // same value the fallback would give them.
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                case UiNotificationTypeId.TradingUnitSent:
                case UiNotificationTypeId.ResourcesSentOnTower:
                    descriptionIconIndex = DescriptionIcon.Resources;
                    break;

                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                    descriptionIconIndex = DescriptionIcon.BattleArrived;
                    break;

                case UiNotificationTypeId.ReinforcementUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.ReinforcementWasSentToMe:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                    descriptionIconIndex = DescriptionIcon.Reinforcement;
                    break;

                case UiNotificationTypeId.AllianceInviteSent:
                case UiNotificationTypeId.AllianceInvitationAccepted:
                case UiNotificationTypeId.AllianceRequestAccepted:
                    descriptionIconIndex = DescriptionIcon.Alliance;
                    break;

                case UiNotificationTypeId.AttackWasSentToMe:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                    descriptionIconIndex = DescriptionIcon.Attack;
                    break;

                case UiNotificationTypeId.NickChanged:
                    descriptionIconIndex = DescriptionIcon.NickChanged;
                    break;

                case UiNotificationTypeId.UnitArrivedBack:
                    descriptionIconIndex = DescriptionIcon.UnitReturnedBack;
                    break;

                case UiNotificationTypeId.UnitInBunker:
                    descriptionIconIndex = DescriptionIcon.Bunker;
                    break;

                case UiNotificationTypeId.UnitReturnedFromBunker:
                    descriptionIconIndex = DescriptionIcon.TroopsReturnedFromBunker;
                    break;

                case UiNotificationTypeId.AntigenSent:
                    descriptionIconIndex = DescriptionIcon.Antigen;
                    break;

                case UiNotificationTypeId.MorganaAttacksEmitter:
                    descriptionIconIndex = DescriptionIcon.Morgana;
                    break;

                // Gold, bluelight and every black-market purchase or activation type share the
                // GoldMoney icon.
                case UiNotificationTypeId.GoldMoneySentOnTower:
                case UiNotificationTypeId.GoldMoneyAdded:
                case UiNotificationTypeId.BlackMarketUnitWasBought:
                case UiNotificationTypeId.BlackMarketDrawingWasBought:
                case UiNotificationTypeId.BlackMarketSkinWasBought:
                case UiNotificationTypeId.BlackMarketCaravansBoostWasBought:
                case UiNotificationTypeId.BlackMarketSkillPointWasBought:
                case UiNotificationTypeId.BlackMarketExtraUsersWasBought:
                case UiNotificationTypeId.BlackMarketItemBought:
                case UiNotificationTypeId.BluelightAdded:
                case UiNotificationTypeId.BlackMarketItemActivated:
                    descriptionIconIndex = DescriptionIcon.GoldMoney;
                    break;

                case UiNotificationTypeId.IntelligenceUnitArrived:
                case UiNotificationTypeId.IntelligenceUnitArrivedToUser:
                    descriptionIconIndex = DescriptionIcon.Intelligence;
                    break;

                case UiNotificationTypeId.TroopsResurrected:
                    descriptionIconIndex = DescriptionIcon.TroopsResurected;
                    break;

                case UiNotificationTypeId.TroopsMutated:
                    descriptionIconIndex = DescriptionIcon.TroopsMutatated;
                    break;

                // Global missions, PvP quests and tournaments all use the GlobalMission icon.
                case UiNotificationTypeId.GlobalMissionCompleted:
                case UiNotificationTypeId.PvpQuestCompleted:
                case UiNotificationTypeId.TournamentCompleted:
                    descriptionIconIndex = DescriptionIcon.GlobalMission;
                    break;

                case UiNotificationTypeId.RaidStoryCompleted:
                    descriptionIconIndex = DescriptionIcon.RaidSideMission;
                    break;

                default:
                    break;
            }

            return descriptionIconIndex;
        }

        /// <summary>
        /// Reward-carrying types get the QuestReward layout. Every other value, including one added
        /// to the enum later, falls to VariaNotificationInfo through default.
        /// </summary>
        public static NotificationContentType GetContentType(UiNotificationTypeId notificationTypeId)
        {
            switch (notificationTypeId)
            {
                case UiNotificationTypeId.PvpQuestAwardReceived:
                case UiNotificationTypeId.QuestAwardReceived:
                case UiNotificationTypeId.GlobalMissionAwardReceived:
                case UiNotificationTypeId.DailyQuestAwardReceived:
                case UiNotificationTypeId.ItemActivated:
                case UiNotificationTypeId.LoyalityPrizeObtained:
                case UiNotificationTypeId.AllianceAchievementBonusReceived:
                case UiNotificationTypeId.TournamentAwardReceived:

                case UiNotificationTypeId.ViralityRewardReceived:
                case UiNotificationTypeId.AllianceMissionChestReceived:
                case UiNotificationTypeId.SessionChestReceived:
                    return NotificationContentType.QuestReward;

                default:
                    return NotificationContentType.VariaNotificationInfo;
            }
        }

        /// <summary>
        /// Resolves the message reference to a report id under a read guard, then hands the id to
        /// OpenReport.
        /// </summary>
        private static void OpenUnitReport(UserRef<Message> reportRef)
        {
            // Returns before any read guard is taken when the notification carried no message
            // reference.
            if (reportRef.IsNull) return;
            long? reportId = null;

            using (var user = AppModel.ReadUser())
            {
                var report = reportRef.Get(user);
                if (report != null)
                {
                    // Only the id is copied out, so this guard is disposed before OpenReport opens
                    // its own read.
                    reportId = report.Header.Id;
                }
            }

            OpenReport(reportId);
        }

        /// <summary>
        /// Opens BattleResultForm for the given report. It skips the open when that same report is
        /// already on top or when the id is null, and it decides whether the battle plays back
        /// based on the user's level.
        /// </summary>
        private static void OpenReport(long? reportId)
        {
            // When the battle result form is already current and shows this very report, the
            // method returns without opening it again. The reportId != null test stops a null id
            // from counting as a match.
            var closeFormIfSameReport = AppViewModel.Forms.CurrentForm;
            if (closeFormIfSameReport != null && closeFormIfSameReport.Type == FormType.BattleResultForm)
            {
                var state = closeFormIfSameReport.CurrentContextState as BattleResultContext.State;
                if (state != null)
                {
                    if (state.MessageId == reportId && reportId != null) return;
                }
            }

            // This check comes after the same-report test. A report that could not be resolved
            // opens nothing.
            if (reportId == null) return;

            var showBattle = true;
            // With no level set, ShowBattle stays true. Otherwise the battle plays only for users
            // at or below that level: with a threshold of 10, level 7 gives true and level 12
            // gives false.
            var autoPlayBattleReportLevel = AppModel.Settings.Features.AutoPlayBattleReportLevel;
            if (autoPlayBattleReportLevel != null)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    showBattle = autoPlayBattleReportLevel != null && user.Experience.Level <= autoPlayBattleReportLevel;
                }
            }

            // reportId.Value cannot throw here because a null id returned above.
            AppViewModel.Forms.Open(
                FormType.BattleResultForm,
                new BattleResultContext.State { MessageId = reportId.Value, ShowBattle = showBattle });
        }

        /// <summary>
        /// Returns the scene-object reference when the notification is a
        /// Notification&lt;SceneObject&gt;. For null or any other payload type, the as cast yields
        /// null and default(UserRef&lt;SceneObject&gt;) is returned.
        /// </summary>
        public static UserRef<SceneObject> GetSoRef(Notification notification)
        {
            var notificationWithMessage = notification as Notification<SceneObject>;

            return notificationWithMessage == null ? default(UserRef<SceneObject>) : notificationWithMessage.Object;
        }
        /// <summary>
        /// Same pattern as GetSoRef, for skill payloads.
        /// </summary>
        public static UserRef<Skill> GetSkillRef(Notification notification)
        {
            var notificationWithMessage = notification as Notification<Skill>;

            return notificationWithMessage == null ? default(UserRef<Skill>) : notificationWithMessage.Object;
        }

        /// <summary>
        /// Same pattern for quest-state payloads. GetQuestIconType and the QuestCompleted tap
        /// branch both read the quest through this method.
        /// </summary>
        public static UserRef<Core.Model.Gameplay.Quests.Data.QuestState> GetQuestStateRef(Notification notification)
        {
            var notificationWithMessage = notification as Notification<Core.Model.Gameplay.Quests.Data.QuestState>;

            return notificationWithMessage == null
                ? default(UserRef<Core.Model.Gameplay.Quests.Data.QuestState>)
                : notificationWithMessage.Object;
        }

        /// <summary>
        /// Private message-payload counterpart used by ClickNotification to find the unit report
        /// passed to OpenUnitReport.
        /// </summary>
        private static UserRef<Message> GetMessageRef(Notification notification)
        {
            var notificationWithMessage = notification as Notification<Message>;

            return notificationWithMessage == null ? default(UserRef<Message>) : notificationWithMessage.Object;
        }

        /// <summary>
        /// Uses a direct cast instead of as, so the caller must pass a
        /// Notification&lt;TroopsOrder&gt;. Any other payload type throws InvalidCastException, and
        /// a null notification throws when Object is read.
        /// </summary>
        public static UserRef<TroopsOrder> GetOrderRef(Notification notification)
        {
            var notificationWithMessage = (Notification<TroopsOrder>) notification;

            return notificationWithMessage.Object;
        }

        /// <summary>
        /// Picks the header icon kind for a notification. Most types map straight to a fixed value;
        /// QuestCompleted reads the quest state through the supplied user guard. A null
        /// notification or an unlisted type gives null.
        /// </summary>
        public static NotificationIconType? GetNotificationIconType(UserReadGuard user, Notification notification)
        {
            if (notification == null) return null;

            switch (notification.TypeId)
            {
                //icon of the Varia charecter
                case UiNotificationTypeId.GlobalMissionCompleted:
                case UiNotificationTypeId.RaidStoryCompleted:
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                case UiNotificationTypeId.TradingUnitReturned:
                case UiNotificationTypeId.TradingUnitSent:
                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.IntelligenceUnitArrived:
                case UiNotificationTypeId.IntelligenceUnitArrivedToUser:
                case UiNotificationTypeId.UnitInBunker:
                case UiNotificationTypeId.UnitReturnedFromBunker:
                case UiNotificationTypeId.ReinforcementWasSentToMe:
                case UiNotificationTypeId.AttackWasSentToMe:
                case UiNotificationTypeId.NickChanged:
                case UiNotificationTypeId.TroopsResurrected:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                case UiNotificationTypeId.UnitArrivedBack:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                case UiNotificationTypeId.AntigenSent:
                case UiNotificationTypeId.ResourcesSentOnTower:
                case UiNotificationTypeId.GoldMoneySentOnTower:
                case UiNotificationTypeId.GoldMoneyAdded:
                case UiNotificationTypeId.TroopsMutated:
                //Black market
                case UiNotificationTypeId.BlackMarketUnitWasBought:
                case UiNotificationTypeId.BlackMarketDrawingWasBought:
                case UiNotificationTypeId.BlackMarketSkinWasBought:
                case UiNotificationTypeId.BlackMarketCaravansBoostWasBought:
                case UiNotificationTypeId.BlackMarketSkillPointWasBought:
                case UiNotificationTypeId.BlackMarketExtraUsersWasBought:
                case UiNotificationTypeId.BlackMarketItemBought:
                case UiNotificationTypeId.AllianceInviteSent:
                case UiNotificationTypeId.AllianceInvitationAccepted:
                case UiNotificationTypeId.AllianceRequestAccepted:
                case UiNotificationTypeId.MineResourcesCollected:
                case UiNotificationTypeId.PvpQuestCompleted:
                case UiNotificationTypeId.BluelightAdded:
                case UiNotificationTypeId.BlackMarketItemActivated:
                case UiNotificationTypeId.AllianceBuildingHelpRequestCreated:
                case UiNotificationTypeId.AllianceBuildingHelpRequestClosed:
                case UiNotificationTypeId.AllianceHelpRequestCreated:
                case UiNotificationTypeId.AllianceHelpRequestClosed:
                    // Transfers, unit movements, bunker, black market, alliance, mine and
                    // help-request events all share the Varia character icon.
                    return NotificationIconType.VariaTypes;
                //server messages
                case UiNotificationTypeId.TournamentCompleted:
                    // TournamentCompleted gives the same VariaTypes value as the group above, from
                    // a separate case.
                    return NotificationIconType.VariaTypes;
                case UiNotificationTypeId.MorganaAttacksEmitter:
                    return NotificationIconType.MorganaAttacks;
                case UiNotificationTypeId.VipActivatorUsed:
                    return NotificationIconType.VipActivators;
                case UiNotificationTypeId.ResetDailyActivated:
                    return NotificationIconType.ResetDailyitem;
                case UiNotificationTypeId.CancelUnit:
                    return NotificationIconType.CancelUnitItem;
                case UiNotificationTypeId.AvatarChanged:
                    return NotificationIconType.UserAvatar;
                case UiNotificationTypeId.ChangeCharacter:
                    return NotificationIconType.CharacterAvatar;
                case UiNotificationTypeId.TechnologyResearchCompleted:
                case UiNotificationTypeId.TrainingCompleted:
                case UiNotificationTypeId.InventoryUpgraded:
                case UiNotificationTypeId.InventoryDestroyed:
                    return NotificationIconType.Object;
                case UiNotificationTypeId.BuildingCompleted:
                    return NotificationIconType.Building;
                //daily quests
                case UiNotificationTypeId.PersonalDailyQuestCompleted:
                case UiNotificationTypeId.AllianceDailyQuestCompleted:
                case UiNotificationTypeId.VipDailyQuestCompleted:
                    return NotificationIconType.DailyQuest;
                //notifications from  gameServer
                case UiNotificationTypeId.QuestCompleted:
                    // Quest completions are the only case that reads model data; the icon depends
                    // on the quest's completion conditions.
                    return GetQuestIconType(user, notification);
                case UiNotificationTypeId.SkillResearchCompleted:
                    return NotificationIconType.Skill;
                case UiNotificationTypeId.AllianceMissionStarted:
                    return NotificationIconType.AllianceMission;
                case UiNotificationTypeId.StaticBonusItemReceived:
                    return NotificationIconType.StaticBonus;
                case UiNotificationTypeId.FinishConversionJob:
                    return NotificationIconType.ResourceConversion;
                case UiNotificationTypeId.SuccesfulTeleportation:
                case UiNotificationTypeId.UnsuccesfulTeleportation:
                case UiNotificationTypeId.SuccesfulAllianceCityTeleportation:
                case UiNotificationTypeId.UnsuccesfulAllianceCityTeleportation:
                    return NotificationIconType.Teleportation;
                case UiNotificationTypeId.GemActivated:
                case UiNotificationTypeId.GemCrafting:
                    return NotificationIconType.Gems;
                case UiNotificationTypeId.TournamentBonusCoeffChanged:
                    return NotificationIconType.Tournament;
                case UiNotificationTypeId.FreeGiftsSent:
                    return NotificationIconType.FreeGifts;
                case UiNotificationTypeId.ExpiredEffect:
                    return NotificationIconType.ExpiredEffect;
                default:
                    // Unlisted types give null, the same result as a null notification.
                    return null;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first hit wins: achievement, then building, ability
        /// and dynamic mine on the first completion, and Object otherwise. For example, a first
        /// completion with both ByBuilding and DynamicMine set yields Building. Moving a check
        /// changes which icon such quests get.
        /// </summary>
        private static NotificationIconType? GetQuestIconType(UserReadGuard user, Notification notification) {
            var state = GetQuestStateRef(notification);
            // Returns null when the notification did not carry a quest-state reference.
            if (state.IsNull) return null;

            var questState = state.Get(user);
            // After the achievement test, only completions[0] is inspected. The list must
            // therefore hold at least one entry for any quest that is not an achievement, or the
            // indexer throws.
            var completions = questState.Completions;
            
            if (QuestItemHelper.CheckIfIsAchievement(completions))
            {
                return NotificationIconType.AchievemetQuest;
            }
            
            if (completions[0].ByBuilding != null)
            {
                return NotificationIconType.Building;
            }

            if (completions[0].ByAbility != null)
            {
                return NotificationIconType.DragonAbility;
            }

            if (completions[0].DynamicMine != null)
            {
                return NotificationIconType.DynamicMine;
            }

            return NotificationIconType.Object;
        }

        /// <summary>
        /// Opens the side mission form at the user's current story and step. It opens nothing when
        /// GetCurrentStory reports no current story.
        /// </summary>
        private static void OpenSideMissionsForm()
        {
            int storyId;
            int stepId;

            using(var user = AppModel.ReadUserOrUseCurrent())
            {
                // Story and step ids are written to locals while the guard is held. The guard
                // closes before the form opens.
                if (!SideMissionContext.GetCurrentStory(user, out storyId, out stepId)) return;
            }

            AppViewModel.Forms.Open(FormType.SideMissionForm,
                                new SideMissionContext.State
                                {
                                    StoryId = storyId,
                                    StepId = stepId
                                });
        }

        /// <summary>
        /// Handles a tap on a notification by opening the form for its type. A null notification
        /// does nothing.
        /// </summary>
        public static void ClickNotification(Notification notification)
        {
            if (notification == null) return;

            switch (notification.TypeId)
            {
                // Incoming reinforcement or attack opens the command center on the moving-units
                // tab.
                case UiNotificationTypeId.ReinforcementWasSentToMe:
                case UiNotificationTypeId.AttackWasSentToMe:
                    {
                        AppViewModel.Forms.Open(FormType.CommandCenter,
                            new CommandCenterContext.State
                                {
                                    TabToOpen = CommandCenterContext.Tab.MovingUnits,
                                });
                        break;
                    }

                // Opens quest info with the quest-state reference taken from the notification
                // payload.
                case UiNotificationTypeId.QuestCompleted:
                    {
                        var state = GetQuestStateRef(notification);
                        AppViewModel.Forms.Open(FormType.QuestInfoForm,
                            new QuestInfoContext.State(state));
                        break;
                    }
                // Trading arrivals open mail on the social reports tab instead of a battle report.
                case UiNotificationTypeId.TradingUnitArrivedToMe:
                case UiNotificationTypeId.TradingUnitArrived:
                    {
                        AppViewModel.Forms.Open(FormType.MailForm,
                            new MailBaseContext.State(MailBaseContext.Tab.SocialReports));
                        break;
                    }

                // Unit arrival and emitter-attack types carry a message payload. OpenUnitReport
                // resolves it and opens the battle result, skipping the open when no reference
                // exists or the same report is already showing.
                case UiNotificationTypeId.BattleUnitArrivedToMe:
                case UiNotificationTypeId.BattleUnitArrived:
                case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
                case UiNotificationTypeId.IntelligenceUnitArrived:
                case UiNotificationTypeId.IntelligenceUnitArrivedToUser:
                case UiNotificationTypeId.ReinforcementArrivedToMe:
                case UiNotificationTypeId.MorganaAttacksEmitter:
                case UiNotificationTypeId.PlayerAttacksEmitter:
                    {
                        var message = GetMessageRef(notification);

                        OpenUnitReport(message);
                        break;
                    }

                // Each daily-quest type opens the same form, preselected to its own kind: Daily,
                // Alliance or Vip.
                case UiNotificationTypeId.PersonalDailyQuestCompleted:
                    {
                        AppViewModel.Forms.Open(FormType.DailyQuestsForm,
                            new DailyQuestsContext.State
                            {
                                Type = Core.Model.Gameplay.Quests.Data.DailyQuestKind.Daily
                            });
                        break;
                    }
                case UiNotificationTypeId.AllianceDailyQuestCompleted:
                    {
                        AppViewModel.Forms.Open(FormType.DailyQuestsForm,
                            new DailyQuestsContext.State
                            {
                                Type = Core.Model.Gameplay.Quests.Data.DailyQuestKind.Alliance
                            });
                        break;
                    }

                case UiNotificationTypeId.VipDailyQuestCompleted:
                    {
                        AppViewModel.Forms.Open(FormType.DailyQuestsForm,
                            new DailyQuestsContext.State
                            {
                                Type =  Core.Model.Gameplay.Quests.Data.DailyQuestKind.Vip
                            });
                        break;
                    }

                // Raid story completion opens the side mission form at the current story, if there
                // is one.
                case UiNotificationTypeId.RaidStoryCompleted:
                    OpenSideMissionsForm();
                    break;

                // A static bonus item opens the player's items on the misc category.
                case UiNotificationTypeId.StaticBonusItemReceived:
                    AppViewModel.Forms.Open(FormType.MyItemsForm,
                        new MyItemsBaseContext.State(Categories.MiscItems));
                    break;
            }


        }
    }
}
