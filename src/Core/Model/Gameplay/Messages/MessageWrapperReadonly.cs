/*
 * Base of the message wrapper: it holds the user's message state and answers queries about it. The
 * constructor picks an external or user-data repository from a feature flag and keeps the user's
 * message data and game data. Three pending id sets collect read, removed and read-global ids
 * until a Purge method hands them out and empties them. ProcessBattle copies battle report details
 * into user and location notes. GetShowingMessage chooses which global message, if any, to
 * present, using a configured or A/B-tested mode.
 */
namespace Assets.Core.Model.Gameplay.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Core.Model.Common.Collections;
    using Assets.Core.Model.Common.Events;
    using Assets.Core.Model.Common.Settings;
    using Data;
    using Effects;
    using Gameplay.Users;
    using Troops;
    using Users.Data;

    public abstract class MessageWrapperReadonly
    {
        public UserEvent OnMessagesAdded = new UserEvent("Messages.OnMessageAdded");
        public UserEvent OnMessagesChanged = new UserEvent("Messages.OnMessagesChanged");
        public UserEvent OnBlackListChanged = new UserEvent("Messages.OnBlackListChanged");
        protected readonly UserGameData GameData;
        protected readonly UserMessageData Data;
        /// <summary>
        /// Pending ids of messages marked read locally; the derived class fills it and
        /// PurgeReadMessages empties it.
        /// </summary>
        protected readonly HashSet<long> ReadMessageIds = new HashSet<long>();
        protected readonly HashSet<long> RemovedMessageIds = new HashSet<long>();
        protected readonly HashSet<int> ReadGlobalMessagesIds = new HashSet<int>();
        protected readonly MessagesRepository MessagesRepository;

        protected MessageWrapperReadonly(User user)
        {
            Data = user.GameData.MessageData.MustBeUpdatable();
            GameData = user.GameData.MustBeUpdatable();

            // The repository kind is fixed at construction because the field is readonly, so a
            // later change to the flag does not swap it.
            MessagesRepository = AppModel.Settings.Features.Messages.ExternalStorageEnabled
                                     ? (MessagesRepository)new ExternalMessagesRepository(user)
                                     : new UserMessagesRepository(user);
        }

        public IMessagesRepository Repository
        {
            get { return MessagesRepository; }
        }

        public List<GlobalMessage> GlobalMessages { get; protected set; }

        public ICollection<long> BlackList
        {
            get { return Data.BlackList; }
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing is pending; otherwise it copies the ids
        /// and clears the set, so each id is handed out once unless put back.
        /// </summary>
        public List<long> PurgeReadMessages()
        {
            if (ReadMessageIds.Count == 0)
            {
                return null;
            }
            var messages = new List<long>(ReadMessageIds);
            ReadMessageIds.Clear();
            return messages;
        }

        public List<long> PurgeRemovedMessages()
        {
            if (RemovedMessageIds.Count == 0)
            {
                return null;
            }
            var messages = new List<long>(RemovedMessageIds);
            RemovedMessageIds.Clear();
            return messages;
        }

        public List<int> PurgeReadGlobalMessages()
        {
            if (ReadGlobalMessagesIds.Count == 0)
            {
                return null;
            }
            var messages = new List<int>(ReadGlobalMessagesIds);
            ReadGlobalMessagesIds.Clear();
            return messages;
        }

        public bool IsRead(GlobalMessage message)
        {
            // Without global message data, every global message counts as read.
            if (GameData.GlobalMessagesData == null)
            {
                return true;
            }
            return !GameData.GlobalMessagesData.UnreadMessageIds.Contains(message.Id);
        }

        public void ProcessBattle(Message message)
        {
            var battleResult = message.Body.BattleResult;
            // Only battle-result messages that carry a result are processed. Robbery or downgrade
            // notes are updated only when the attacker won, while effects are refreshed for both
            // sides whatever the outcome.
            var isBattle = message.Body.TypeId == MessageTypeId.BattleResult && battleResult != null;
            if (isBattle)
            {
                if (battleResult.AttackerWon)
                {
                    var cityInfo = battleResult.AllianceCityInfo;
                    var messageTime = message.Body.Time;

                    var isAttackerRobbery = battleResult.AttackerTroopsOrder == TroopsOrderId.Robbery;
                    // A robbery stores the defender's robbery date, and an attack that downgraded
                    // an alliance city stores the city's downgrade time; both use the message time
                    // rather than the current time.
                    var isAttackCityDowngraded = battleResult.AttackerTroopsOrder == TroopsOrderId.Attack && cityInfo != null && cityInfo.Downgraded;
                    if (isAttackerRobbery)
                    {
                        AppModel.UserNotes.UpdateRobberyDate(battleResult.DefenderUserId, messageTime);
                    }
                    else if(isAttackCityDowngraded)
                    {
                        AppModel.LocationNotes.UpdateLastDowngradeTime(cityInfo.CityId, messageTime);   
                    }
                }

                var now = AppModel.ServerTime.UtcNow;
                UpdateEffects(battleResult.AttackerEffectsByUserId, now);
                UpdateEffects(battleResult.DefenderEffectsByUserId, now);
            }
        }

        /// <summary>
        /// Skips null or empty maps and lists and ignores non-positive user ids, passing each real
        /// user only the effects still active at now. For example, at 12:00, effects lasting until
        /// 11:00 and 13:00 leave only the 13:00 one.
        /// </summary>
        private void UpdateEffects(Dictionary<long, List<LightEffectItem>> effectsByUserId, DateTime now)
        {
            if (effectsByUserId.IsNullOrEmpty())
            {
                return;
            }
            foreach (var pair in effectsByUserId)
            {
                var userId = pair.Key;
                var effects = pair.Value;
                if (effects.IsNullOrEmpty())
                {
                    continue;
                }
                var isTrueUserId = userId > 0;
                var notExpired = effects.Where(le => le.Until > now).ToList();
                if (isTrueUserId)
                {
                    AppModel.UserNotes.Update(userId, notExpired);
                }
            }
        }

        public int GetGlobalMessagesUnreadCount()
        {
            return GlobalMessages.Count(gm => GameData.GlobalMessagesData.UnreadMessageIds.Contains(gm.Id));
        }

        public MessagePair GetShowingMessage()
        {
            // An AbTest mode is resolved per user: members of the News group get OnceADay and
            // others get ByMessage. Any mode not handled by the switch falls through to the final
            // null.
            var setting = AppModel.Settings.Features.GlobalMessageShowMode;
            var modeId = setting.Id;
            if (modeId == GlobalMessageShowModeId.AbTest)
            {
                modeId = AppModel.AbTest.IsUserInGroup(Assets.Core.Model.Common.AbTests.AbTestGroupId.News)
                             ? GlobalMessageShowModeId.OnceADay
                             : GlobalMessageShowModeId.ByMessage;
            }

            switch (modeId)
            {
                case GlobalMessageShowModeId.ByMessage:
                    return ByMessage();

                case GlobalMessageShowModeId.OnceADay:
                    return OnceADay(setting.MinLevel, setting.DaysAfterRegistration);
            }

            return null;
        }

        private MessagePair ByMessage()
        {
            // Each pair keeps the message's position in GlobalMessages while the pairs are ordered
            // by id, highest first, so the newest qualifying message wins.
            var pairs = GlobalMessages
                .Select((m, i) => new MessagePair { Index = i, Message = m })
                .OrderByDescending(p => p.Message.Id)
                .ToList();

            foreach (var pair in pairs)
            {
                var firstSignInToday = UserReadGuard.Current.Stats.IsFirstSignInToday;
                var isRead = IsRead(pair.Message);
                // Show always qualifies, ShowIfNotRead needs an unread message, ShowOnFirst needs
                // the first sign-in today, and ShowOnFirstIfNotRead needs both; other modes are
                // passed over. For example, id 5 set to ShowOnFirst on a later sign-in and id 3
                // set to ShowIfNotRead but already read give null.
                switch (pair.Message.ShowMode)
                {
                    case ShowOnLoginMode.Show:
                        return pair;

                    case ShowOnLoginMode.ShowIfNotRead:
                        if (!isRead)
                        {
                            return pair;
                        }
                        break;

                    case ShowOnLoginMode.ShowOnFirst:
                        if (firstSignInToday)
                        {
                            return pair;
                        }
                        break;

                    case ShowOnLoginMode.ShowOnFirstIfNotRead:
                        if (firstSignInToday && !isRead)
                        {
                            return pair;
                        }
                        break;
                }
            }

            return null;
        }

        private MessagePair OnceADay(int minLevel, int daysAfterRegistration)
        {
            // With no unread global message this falls back to ByMessage. Otherwise the oldest
            // unread message is shown only on the first sign-in today, and only to accounts that
            // meet both limits.
            var counter = GetNotReadMessage();
            if (counter == null)
            {
                return ByMessage();
            }

            if (!UserReadGuard.Current.Stats.IsFirstSignInToday)
            {
                return null;
            }

            var level = GameData.Account.Level;
            var accountAge = AppModel.ServerTime.UtcNow - UserReadGuard.Current.Stats.RegistratinTime;
            // TimeSpan.Days counts whole days, so with daysAfterRegistration 3 an account aged 2
            // days 23 hours is still refused.
            if (level < minLevel || accountAge.Days < daysAfterRegistration)
            {
                return null;
            }

            return counter;
        }

        /// <summary>
        /// Finds the unread message with the lowest id and keeps its index in the list; the strict
        /// comparison keeps the earlier message when ids are equal. For example, unread ids [7, 4,
        /// 9] give index 1 and id 4, and the result is null when all are read.
        /// </summary>
        private MessagePair GetNotReadMessage()
        {
            var index = 0;
            GlobalMessage result = null;

            for (var i = 0; i < GlobalMessages.Count; i++)
            {
                var message = GlobalMessages[i];
                if (IsRead(message))
                {
                    continue;
                }

                if (result == null)
                {
                    index = i;
                    result = message;
                    continue;
                }

                if (result.Id > message.Id)
                {
                    index = i;
                    result = message;
                }
            }

            if (result == null)
            {
                return null;
            }

            return new MessagePair
                   {
                       Index = index,
                       Message = result
                   };
        }
    }
}
