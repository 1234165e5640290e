/*
 * Keeps the client's chat state: the chat rooms keyed case-insensitively by id, per-room ban info,
 * and the administrative messages that are copied into rooms. Init derives the user's radio,
 * regional and notification room ids from the user id and settings. UpdateAllianceRoomIds adds the
 * alliance rooms the user's rank may see. Each auto-refresh cycle calls AutorefreshStarting to
 * fill the request with the session id, last known message id and room list, then
 * AutorefreshSucceed to merge the response: it resets rooms on a new session, turns notification
 * rooms into server notifications and localized alliance lines, censors and filters messages, and
 * spreads administrative messages. Shared state is guarded by one lock object, and changes are
 * signalled through OnChatUpdated and OnUnreadUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.ProfanityFilter;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Alliances.Notifications;
using Assets.Core.Model.Gameplay.AutoRefresh;
using Assets.Core.Model.Gameplay.AutoRefresh.ServerNotifications;
using Assets.Core.Model.Gameplay.Chat.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Notes;
using Json;

namespace Assets.Core.Model.Gameplay.Chat {
    public class ChatManager {
        public static readonly TimeSpan BanInfoTimeout = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Room ids are a prefix plus a suffix: radio rooms take a number, regional rooms a locale
        /// and number, and alliance rooms the alliance id, while the admin room is the bare name.
        /// Prefixes are tested with StartsWith, and "an." does not match the alliance prefix "a."
        /// because its second character differs.
        /// </summary>
        private const string RadioRoomPrefix = "m.";
        private const string RegionalRoomPrefix = "r.";
        private const string AllianceRoomPrefix = "a.";
        private const string AllianceCustomRoomPrefix = "z.";
        private const string AdminRoomName = "n";
        private const string UserNotificationRoomPrefix = "u.";
        private const string AllianceNotificationRoomPrefix = "an.";
        /// <summary>
        /// Guards the room, ban and admin-message collections and the session fields; the public
        /// room id properties are assigned outside it in UpdateAllianceRoomIds.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Both dictionaries ignore case, so room ids that differ only in case map to the same
        /// entry.
        /// </summary>
        private readonly Dictionary<string, BanRoomInfo> _roomBanInfos = new Dictionary<string, BanRoomInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ChatRoom> _rooms = new Dictionary<string, ChatRoom>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Administrative messages received in the current session, kept so that rooms created
        /// later can be seeded with them; cleared by Init and whenever the session id changes.
        /// </summary>
        private readonly List<ChatMessage> _adminMessages = new List<ChatMessage>();

        private bool _inited;
        private int _usersPerRadioRoom;
        private int _usersPerRegionalRoom;
        private int _maxMessagesPerRoom;
        /// <summary>
        /// The session id and last known message id are echoed in each refresh request and replaced
        /// from each response.
        /// </summary>
        private long _sessionId;
        private long _knownMessageId;
        /// <summary>
        /// True when the current request was sent with a non-zero known message id, that is after
        /// the first fetch of a session; only then are incoming messages from other users flagged
        /// unread.
        /// </summary>
        private bool _isNeedMarkAsUnread;

        /// <summary>
        /// Alliance room ids the user may join, both main and custom, rebuilt by
        /// UpdateAllianceRoomIds; the regional set holds one room per enabled language.
        /// </summary>
        private HashSet<string> _allianceRoomIds;
        private HashSet<string> _regionalRoomIds;

        public EventNoExcept OnChatUpdated = new EventNoExcept();
        public UserEvent OnUnreadUpdated = new UserEvent("ChatManager.OnUnreadUpdated");
        
        public string RadioRoomId { get; private set; }
        public string AllianceRoomId { get; private set; }
        public string UserNotificationRoomId { get; private set; }
        public string AllianceNotificationRoomId { get; private set; }

        /// <summary>
        /// Runs once until Clear is called; a repeated call returns early and keeps the earlier
        /// limits.
        /// </summary>
        public void Init(int usersPerRadioRoom, int usersPerRegionalRoom, int maxMessagesPerRoom) {
            lock (_syncObject) {
                if(_inited)
                    return;

                _usersPerRadioRoom = usersPerRadioRoom;
                _maxMessagesPerRoom = maxMessagesPerRoom;
                _usersPerRegionalRoom = usersPerRegionalRoom;

                // Users are bucketed into numbered rooms by integer division: with 500 users per
                // room, user 1234 gives 1234 / 500 = 2, plus 1, so room "m.3". A zero limit puts
                // everyone in room 1 and avoids dividing by zero.
                int radioRoomNumber = _usersPerRadioRoom != 0 ? (int)(AppModel.UserId / _usersPerRadioRoom) + 1 : 1;
                RadioRoomId = RadioRoomPrefix + radioRoomNumber;

                UserNotificationRoomId = UserNotificationRoomPrefix + AppModel.UserId;
                _allianceRoomIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Regional ids depend on _usersPerRegionalRoom, so that field must be assigned
                // before this line.
                _regionalRoomIds = new HashSet<string>(AppModel.Settings.GetEnabledLanguages().Select(l => GetRegionalRoomId(l)), StringComparer.OrdinalIgnoreCase);

                _sessionId = 0;
                _knownMessageId = 0;
                _isNeedMarkAsUnread = false;

                _rooms.Clear();
                _roomBanInfos.Clear();
                _adminMessages.Clear();

                _inited = true;
            }

            // Called outside the lock because it reads user data under its own guard and then
            // takes the lock itself.
            UpdateAllianceRoomIds();
        }

        /// <summary>
        /// Only drops the initialized flag so that the next Init rebuilds everything; rooms and ids
        /// stay as they are until then.
        /// </summary>
        public void Clear() {
            lock(_syncObject)
                _inited = false;
        }


        /// <summary>
        /// Returns null for an empty id or an unknown room; the lookup ignores case.
        /// </summary>
        public ChatRoom GetRoom(string id) {
            if (string.IsNullOrEmpty(id))
                return null;

            lock(_syncObject) {
                ChatRoom result;
                return _rooms.TryGetValue(id, out result) ? result : null;
            }
        }

        /// <summary>
        /// Listeners are notified even if no room with that id existed.
        /// </summary>
        public void RemoveRoom(string id) {
            if (string.IsNullOrEmpty(id))
                return;

            lock(_syncObject)
                _rooms.Remove(id);

            OnChatUpdated.Enqueue();
        }

        /// <summary>
        /// Raises OnUnreadUpdated only when the message goes from unread to read, so repeated calls
        /// on a read message stay silent.
        /// </summary>
        public void ReadMessage(ChatMessage message) {
            var isRead = message.IsRead;
            message.IsRead = true;
            if (!isRead)
                OnUnreadUpdated.Enqueue();
        }

        /// <summary>
        /// Recomputes which alliance rooms the user can see from the current user data, updates the
        /// public alliance room ids, and creates rooms for any newly visible id.
        /// </summary>
        public void UpdateAllianceRoomIds() {
            var roomIds = new HashSet<string>();

            UserChatSettings settings;

            using (var gd = AppModel.ReadUserOrUseCurrent()) {
                settings = gd.ChatSettings.Get();

                // Both an alliance and a rank are required; otherwise the user has no alliance
                // rooms at all.
                if (gd.Alliance.UserAllianceId != null && gd.Alliance.UserRankId != null) {
                    Dictionary<int, AllianceChatRoomData> rooms = gd.Alliance.Chat.RoomsFromUser;
                    if (rooms != null) {
                        foreach (KeyValuePair<int, AllianceChatRoomData> kvp in rooms) {
                            var id = (AllianceChatRoomId) kvp.Key;
                            AllianceChatRoomData roomData = kvp.Value;

                            // A custom room is included only when its allowed ranks contain the
                            // user's rank.
                            if (roomData.AllowedRanks.Contains((int) gd.Alliance.UserRankId.Value)) {
                                roomIds.Add(GetCustomAllianceRoomId(gd.Alliance.UserAllianceId.Value, id));
                            }
                        }
                    }

                    // Invited members get no main alliance room or alliance notification room, but
                    // custom rooms whose allowed ranks include the invited rank have already been
                    // added above.
                    if (gd.Alliance.UserRankId == AllianceMemberRankId.Invited) {
                        AllianceRoomId = null;
                        AllianceNotificationRoomId = null;
                    } else {
                        long id = gd.Alliance.UserAllianceId.Value;
                        AllianceRoomId = AllianceRoomPrefix + id;
                        AllianceNotificationRoomId = AllianceNotificationRoomPrefix + id;
                        roomIds.Add(AllianceRoomId);
                    }
                } else {
                    AllianceRoomId = null;
                    AllianceNotificationRoomId = null;
                }
            }

            lock (_syncObject) {
                // The set is rebuilt from scratch, but rooms whose ids dropped out stay in _rooms;
                // only missing rooms are created.
                _allianceRoomIds.Clear();

                var updated = false;

                foreach (string id in roomIds) {
                    _allianceRoomIds.Add(id);

                    if (_rooms.ContainsKey(id))
                        continue;

                    ChatRoom room = new ChatRoom(id, _maxMessagesPerRoom);

                    // New alliance rooms get the session's admin messages only when the feature
                    // flag allows admin messages in alliance rooms, and these are added as read.
                    if (AppModel.Settings.Features.AllianceAdminMessagesEnabled)
                        room.AddAdminMessages(_adminMessages, settings, false);

                    _rooms.Add(id, room);

                    updated = true;
                }

                // Resetting the session id to 0 makes the next request carry 0. When the
                // response's session id then differs, every room is cleared and refilled, which
                // gives the new rooms their history.
                if (updated) {
                    _sessionId = 0;
                    OnChatUpdated.Enqueue();
                }
            }
        }

        public BanRoomInfo GetBanInfo(string id) {
            if (string.IsNullOrEmpty(id))
                return null;

            lock(_syncObject) {
                BanRoomInfo result;
                return _roomBanInfos.TryGetValue(id, out result) ? result : null;
            }
        }

        /// <summary>
        /// Stores or replaces the ban entry for one room; a null info is stored as is.
        /// </summary>
        public void UpdateBanInfo(string roomId, BanRoomInfo info) {
            lock(_syncObject)
                _roomBanInfos[roomId] = info;
        }

        /// <summary>
        /// Merges the given entries over existing ones: rooms absent from infos keep their previous
        /// ban info, and a null dictionary is ignored.
        /// </summary>
        public void UpdateBanInfos(Dictionary<string, BanRoomInfo> infos) {
            if (infos == null)
                return;

            lock(_syncObject) {
                foreach(KeyValuePair<string, BanRoomInfo> pair in infos) {
                    var roomId = pair.Key;
                    var info = pair.Value;
                    _roomBanInfos[roomId] = info;
                }
            }
        }

        /// <summary>
        /// Fills the chat part of a refresh request under the lock. The request always asks for the
        /// radio, admin and user notification rooms. It adds the alliance notification room when
        /// the user has one, plus every regional room and every alliance room.
        /// </summary>
        public void AutorefreshStarting(AutoRefreshRequestDto request) {
            lock (_syncObject) {
                ChatRefreshRequest dto = request.ChatRefresh;

                dto.SessionId = _sessionId;
                dto.KnownMessageId = _knownMessageId;

                // A known id of 0 means nothing has been received in this session yet, so the
                // messages in the reply count as history and are not flagged unread.
                _isNeedMarkAsUnread = _knownMessageId != 0;

                dto.RoomIds.Add(RadioRoomId);
                dto.RoomIds.Add(AdminRoomName);
                dto.RoomIds.Add(UserNotificationRoomId);

                if (!string.IsNullOrEmpty(AllianceNotificationRoomId))
                    dto.RoomIds.Add(AllianceNotificationRoomId);

                dto.RoomIds.AddRange(_regionalRoomIds);
                dto.RoomIds.AddRange(_allianceRoomIds);
            }
        }

        /// <summary>
        /// Merges a refresh response. User data is read first, without the chat lock, and rooms are
        /// then updated under the lock. Server notifications are processed and user notes refreshed
        /// only after the lock is released.
        /// </summary>
        public void AutorefreshSucceed(AutoRefreshResponseDto response) {
            ChatRefreshResponse dto = response.ChatRefresh;

            if (dto == null)
                return;

            List<long> blackList = null;
            UserChatSettings settings;

            using (UserReadGuard user = AppModel.ReadUser()) {
                settings = user.ChatSettings.Get();

                // The blacklist is copied so it can still be used after the user read guard is
                // released.
                if (user.Messages.BlackList.Count > 0)
                    blackList = new List<long>(user.Messages.BlackList);
            }

            var notifications = new List<ServerNotification>();

            lock (_syncObject) {
                // A different session id invalidates everything held: Clear is called on each room
                // while the rooms stay in the dictionary, ban infos and admin messages are
                // dropped, and nothing in this reply is marked unread.
                if (_sessionId != dto.SessionId) {
                    _isNeedMarkAsUnread = false;

                    foreach (ChatRoom room in _rooms.Values)
                        room.Clear();

                    _roomBanInfos.Clear();
                    _adminMessages.Clear();
                }

                _sessionId = dto.SessionId;
                _knownMessageId = dto.KnownMessageId;

                // With no room updates this returns inside the lock, so neither notification
                // processing nor the user-notes refresh runs for this response.
                if (dto.RoomUpdates.IsNullOrEmpty())
                    return;

                ChatRoomUpdate administrativeUpdate = null;
                ChatRoomUpdate allianceNotificationUpdate = null;

                foreach (ChatRoomUpdate roomUpdate in dto.RoomUpdates) {
                    // Notification rooms carry JSON payloads rather than chat text.
                    // BuildNotifications parses each one into a ServerNotification and replaces
                    // roomUpdate.Messages with localized lines made from its alliance
                    // notifications.
                    if (IsNotification(roomUpdate)) {
                        var isAllianceNotification = IsAllianceNotification(roomUpdate);
                        var isUserNotification = IsUserNotification(roomUpdate);

                        IEnumerable<ServerNotification> serverNotifications =
                            BuildNotifications(ref roomUpdate.Messages);

                        // User notification rooms only feed server notifications; their messages
                        // never enter a chat room.
                        if (isUserNotification) {
                            notifications.AddRange(serverNotifications);
                            continue;
                        } else if (isAllianceNotification) {
                            // Alliance notifications are dropped entirely while the user has no
                            // alliance notification room, for example while only invited.
                            if (string.IsNullOrEmpty(AllianceNotificationRoomId))
                                continue;

                            notifications.AddRange(serverNotifications);
                            // The remaining lines are later shown as admin messages in the main
                            // alliance room; if a response holds several alliance notification
                            // updates, only the last one is kept.
                            roomUpdate.Messages.RemoveAll(m => string.IsNullOrEmpty(m.Text));

                            if (roomUpdate.Messages.Count != 0)
                                allianceNotificationUpdate = roomUpdate;
                            continue;
                        }
                    }

                    // For ordinary rooms, text is censored and blacklisted senders are removed
                    // before the messages reach any room, the admin room included.
                    roomUpdate.Messages.ForEach(message => message.Text = ProfanityManager.Censor(message.Text));

                    if (blackList != null)
                        roomUpdate.Messages.RemoveAll(m => blackList.Contains(m.UserId));

                    // The admin room is not stored as a room. Its update is applied after the loop
                    // so that rooms created by this same response receive it too.
                    if (roomUpdate.RoomId == AdminRoomName) {
                        administrativeUpdate = roomUpdate;
                        continue;
                    }

                    ChatRoom room;
                    // A room first seen in this response is created with its messages and seeded
                    // with the session's stored admin messages. For alliance rooms with alliance
                    // admin messages disabled, it is not seeded; any incoming messages only raise
                    // OnUnreadUpdated.
                    if (!_rooms.TryGetValue(roomUpdate.RoomId, out room)) {
                        room = new ChatRoom(roomUpdate.RoomId, _maxMessagesPerRoom, roomUpdate.Messages);

                        var canAddAdminMessages = !IsAllianceRoom(roomUpdate.RoomId) ||
                                                  AppModel.Settings.Features.AllianceAdminMessagesEnabled;

                        if (canAddAdminMessages)
                            room.AddAdminMessages(_adminMessages, settings, _isNeedMarkAsUnread);
                        else if(!roomUpdate.Messages.IsNullOrEmpty())
                            OnUnreadUpdated.Enqueue();

                        _rooms.Add(roomUpdate.RoomId, room);
                        continue;
                    }


                    var hasUnreadMessages = false;
                    // Messages for an existing room are flagged unread only after the first fetch
                    // of the session, and only when someone other than the current user sent them.
                    foreach(ChatMessage message in roomUpdate.Messages) {
                        if (!_isNeedMarkAsUnread) 
                            continue;

                        if(message.UserId == AppModel.UserId)
                            continue;

                        message.IsRead = false;
                        hasUnreadMessages = true;
                    }

                    room.AddMessages(roomUpdate.Messages);

                    if (hasUnreadMessages)
                        OnUnreadUpdated.Enqueue();
                }

                // Admin messages are applied before alliance notifications, and both run after
                // every room named in the response exists.
                TryAddAdminMessages(administrativeUpdate, settings);
                TryAddAllianceNotificationsMessages(allianceNotificationUpdate, settings);
            }

            // Runs outside the lock, once the chat state has been fully updated.
            if(notifications.Count > 0)
                AppModel.ServerNotifications.ProcessNotifications(notifications);

            RefreshUserNotes();
        }

        /// <summary>
        /// Records the admin messages for rooms created later and adds them to every regional room.
        /// It also adds them to the main alliance rooms when the feature flag allows, creating any
        /// of those rooms that are missing.
        /// </summary>
        private void TryAddAdminMessages(ChatRoomUpdate update, UserChatSettings settings) {
            if (update == null || update.RoomId != AdminRoomName)
                return;

            _adminMessages.AddRange(update.Messages);

            foreach (string roomId in EnumerateRoomIds(AppModel.Settings.Features.AllianceAdminMessagesEnabled)) {
                ChatRoom room;
                if (!_rooms.TryGetValue(roomId, out room))
                    _rooms.Add(roomId, room = new ChatRoom(roomId, _maxMessagesPerRoom));

                room.AddAdminMessages(update.Messages, settings, _isNeedMarkAsUnread);
            }
        }

        /// <summary>
        /// Alliance notification lines go only into the main alliance room, and only if that room
        /// already exists; otherwise they are dropped.
        /// </summary>
        private void TryAddAllianceNotificationsMessages(ChatRoomUpdate update, UserChatSettings settings) {
            if (update == null || update.Messages.IsNullOrEmpty())
                return;

            if (AllianceRoomId == null)
                return;

            ChatRoom room;
            if (!_rooms.TryGetValue(AllianceRoomId, out room))
                return;

            room.AddAdminMessages(update.Messages, settings, _isNeedMarkAsUnread);
        }

        /// <summary>
        /// Yields the main alliance rooms (prefix "a.", never the custom "z." rooms) when asked,
        /// then every regional room; the radio room is not included.
        /// </summary>
        private IEnumerable<string> EnumerateRoomIds(bool includeAllianceRooms) {
            foreach (string id in _allianceRoomIds) {
                if (includeAllianceRooms && id.StartsWith(AllianceRoomPrefix))
                    yield return id;
            }

            foreach(string id in _regionalRoomIds)
                yield return id;
        }

        /// <summary>
        /// Collects the users and alliances referenced by messages in any room whose notes are not
        /// yet loaded and requests them with GetNotesCmd, raising OnChatUpdated when the command
        /// succeeds. When nothing is missing it raises OnChatUpdated at once. The command runs
        /// outside the lock.
        /// </summary>
        private void RefreshUserNotes() {
            var userIds = new HashSet<long>();
            var allianceIds = new HashSet<long>();

            lock (_syncObject) {
                foreach (KeyValuePair<string, ChatRoom> kvp in _rooms) {
                    foreach (ChatMessage message in kvp.Value.Messages) {
                        TryAdd(AppModel.UserNotes, userIds, message.UserId);

                        if (message.AdministrativeMessage == null)
                            continue;

                        if (message.AdministrativeMessage.UserId != null)
                            TryAdd(AppModel.UserNotes, userIds, message.AdministrativeMessage.UserId.Value);

                        if (message.AdministrativeMessage.AllianceA != null)
                            TryAdd(AppModel.AllianceNotes, allianceIds, message.AdministrativeMessage.AllianceA.Value);

                        if (message.AdministrativeMessage.AllianceB != null)
                            TryAdd(AppModel.AllianceNotes, allianceIds, message.AdministrativeMessage.AllianceB.Value);
                    }
                }

                if (userIds.Count == 0 && allianceIds.Count == 0) {
                    OnChatUpdated.Enqueue();
                    return;
                }
            }

            new GetNotesCmd(userIds.ToList(), allianceIds.ToList(), null, false, true, true).IfOk(cmd => OnChatUpdated.Enqueue()).Execute();
        }

        /// <summary>
        /// Adds the id only when the note manager has no note for it, so notes already loaded are
        /// not requested again.
        /// </summary>
        private void TryAdd<TKey, TNote>(NoteManager<TKey, TNote> noteManager, HashSet<TKey> ids, TKey id) where TNote : class, INote<TKey> {
            if (!noteManager.Contains(id))
                ids.Add(id);
        }



        private bool IsNotification(ChatRoomUpdate roomUpdate) {
            return IsUserNotification(roomUpdate) || IsAllianceNotification(roomUpdate);
        }

        private bool IsUserNotification(ChatRoomUpdate roomUpdate) {
            return roomUpdate.RoomId.StartsWith(UserNotificationRoomPrefix);
        }

        private bool IsAllianceNotification(ChatRoomUpdate roomUpdate) {
            return roomUpdate.RoomId.StartsWith(AllianceNotificationRoomPrefix);
        }

        /// <summary>
        /// Takes the list by ref and replaces it with the generated chat lines. One
        /// ServerNotification is returned per input message, while each message may yield zero or
        /// more lines.
        /// </summary>
        private IEnumerable<ServerNotification> BuildNotifications(ref List<ChatMessage> roomUpdates) {
            var messages = new List<ChatMessage>();
            var serverNotifications = new List<ServerNotification>();

            foreach (ChatMessage notification in roomUpdates) {
                List<string> texts;
                ServerNotification serverNotification = BuildNotification(notification, out texts);
                List<ChatMessage> chatMessages = BuildChatMessages(notification, texts);

                serverNotifications.Add(serverNotification);

                if (!chatMessages.IsNullOrEmpty())
                    messages.AddRange(chatMessages);
            }

            roomUpdates = messages;
            return serverNotifications;
        }

        /// <summary>
        /// Parses the message text as ServerNotification JSON and builds one localized line per
        /// alliance notification that BuildMessage can turn into text; null results are skipped.
        /// </summary>
        private ServerNotification BuildNotification(ChatMessage notification, out List<string> messages) {
            messages = new List<string>();
            ServerNotification data = notification.Text.FromJsonStr<ServerNotification>();

            List<AllianceNotification> allianceNotifications = data.AllianceNotifications;
            if (allianceNotifications != null) {
                if (allianceNotifications.Count > 0)
                    messages.AddRange(from n in allianceNotifications select BuildMessage(n) into txt where txt != null select txt);
            }

            return data;
        }

        /// <summary>
        /// Returns null for types that produce no chat line and whenever the data a type needs is
        /// missing; the first group of types is always silent.
        /// </summary>
        private string BuildMessage(AllianceNotification notification) {
            if (notification.Data == null)
                return null;

            int? level = notification.Data.Level;
            MapPos mapPos = notification.Data.Position;
            int? techId = notification.Data.TechId;
            AllianceResources allianceResources = notification.Data.AllianceResources;

            switch (notification.Type) {
                case AllianceNotificationType.CityRefreshEffectiveLevels:
                case AllianceNotificationType.CityTechnologyUpgradeStarted:
                case AllianceNotificationType.CityUpgradeStarted:
                case AllianceNotificationType.CityUnitsChanged:
                case AllianceNotificationType.AllianceResourcesChanged:
                case AllianceNotificationType.AllianceEnemyCityDowngraded:
                    return null;
                case AllianceNotificationType.CityTechnologyUpgradeFinished:
                    if(techId == null || level == null)
                        return null;

                    // The technology's localized name and the new level fill the template.
                    AllianceCityTechnologyType technologyType = StaticData.Current.AllianceCityData.GetTechnologyType(techId.Value);

                    LocalizedText cityTypeName = technologyType.Name;
                    return Localizer.Instance.Localize("allianceChat-technology-upgradeFinished", cityTypeName, level.Value);
                case AllianceNotificationType.CityUpgradeFinished:
                    if(level == null)
                        return null;

                    return Localizer.Instance.Localize("allianceChat-city-upgradeFinished", level.Value);
                case AllianceNotificationType.CityCreated:
                    if(mapPos == null)
                        return null;

                    return Localizer.Instance.Localize("allianceChat-city-created", mapPos.ToString());
                case AllianceNotificationType.CityTeleported:
                    if(mapPos == null)
                        return null;

                    return Localizer.Instance.Localize("allianceChat-city-teleported", mapPos.ToString());
                case AllianceNotificationType.CityDowngraded:
                    // Needs both the resources and the level; the cash amount fills the template.
                    return allianceResources != null && level != null ? Localizer.Instance.Localize("allianceChat-city-downgraded", level.Value, allianceResources.Cash) : null;
                case AllianceNotificationType.CityUpgradeInterrupted:
                    return allianceResources != null ? Localizer.Instance.Localize("allianceChat-city-upgradeInterrupted", allianceResources.Cash) : null;
            }

            return null;
        }

        /// <summary>
        /// Copies the base message once per text, giving each copy a negative id derived from the
        /// base id: base 100 with two texts gives -101 and -102. Each copy carries a fresh
        /// AdministrativeChatMessage whose ids are unset.
        /// </summary>
        private List<ChatMessage> BuildChatMessages(ChatMessage baseMsg, List<string> texts) {
            if(baseMsg == null || texts == null || texts.Count == 0)
                return null;

            long baseId = baseMsg.Id;

            var result = new List<ChatMessage>();
            for(var i = 0; i < texts.Count; i++) {
                ChatMessage message = baseMsg.Copy();
                message.Id = -(baseId + i + 1);
                message.Text = texts[i];
                message.AdministrativeMessage = new AdministrativeChatMessage();
                result.Add(message);
            }

            return result;
        }

        /// <summary>
        /// Regional rooms bucket users the same way as radio rooms, but per language: with 1000
        /// users per room, user 1234 gives 1234 / 1000 + 1 = 2, so the id is "r." plus the locale
        /// plus ".2".
        /// </summary>
        public string GetRegionalRoomId(Language language) {
            int regionalRoomNumber = _usersPerRegionalRoom != 0 ? (int)(AppModel.UserId / _usersPerRegionalRoom) + 1 : 1;
            return string.Format("{0}{1}.{2}", RegionalRoomPrefix, language.ToLocale(), regionalRoomNumber);
        }

        /// <summary>
        /// Formats "z.", the string form of the room enum value, a dot and the alliance id;
        /// UpdateAllianceRoomIds uses this to build the custom room ids it requests.
        /// </summary>
        public string GetCustomAllianceRoomId(long allianceId, AllianceChatRoomId roomId) {
            return string.Format("{0}{1}.{2}", AllianceCustomRoomPrefix, roomId, allianceId);
        }

        /// <summary>
        /// True for the user's own radio room or any enabled regional room; radio rooms with other
        /// numbers return false.
        /// </summary>
        public bool IsRadioRoom(string roomId) {
            return roomId == RadioRoomId || _regionalRoomIds.Contains(roomId);
        }

        /// <summary>
        /// Covers main ("a.") and custom ("z.") alliance rooms; alliance notification rooms ("an.")
        /// do not match.
        /// </summary>
        public bool IsAllianceRoom(string roomId) {
            return roomId.StartsWith(AllianceRoomPrefix) || roomId.StartsWith(AllianceCustomRoomPrefix);
        }

        /// <summary>
        /// Builds the display text for an administrative message. It returns null for unhandled
        /// types, or when a needed user or alliance note is not loaded; RefreshUserNotes requests
        /// such notes and raises OnChatUpdated when they arrive.
        /// </summary>
        public string GetAdministrativeMessage(AdministrativeChatMessage message) {
            if (message == null)
                throw new NullReferenceException("Message == null");

            ILocalizator localizator = Localizer.Instance;
            string result = null;

            switch (message.Type) {
                case AdministrativeChatMessageType.EnemyRequestAccepted:
                    result = BuildDiplomaticRelationText("common-administrativeMessage-enemyRequestAccepted", message);
                    break;

                case AdministrativeChatMessageType.WarRequestAccepted:
                    result = BuildDiplomaticRelationText("common-administrativeMessage-warRequestAccept", message);
                    break;

                case AdministrativeChatMessageType.WarRequestDeclined:
                    result = BuildDiplomaticRelationText("common-administrativeMessage-warRequestDeclined", message);
                    break;

                case AdministrativeChatMessageType.WarCanceled:
                    result = BuildDiplomaticRelationText("common-administrativeMessage-warCanceled", message);
                    break;

                case AdministrativeChatMessageType.PvpRatingWinner:
                    if (message.UserId != null) {
                        UserNote note = AppModel.UserNotes[message.UserId.Value];
                        if (note != null)
                            result = string.Format(localizator.Localize("common-administrativeMessage-pvpRatingWinner"), note.SectorName, message.Points);
                    }
                    break;

                // Picks a template by which alliances are set: both, only A, or otherwise B alone.
                case AdministrativeChatMessageType.TowerOccuppied:
                    if (message.AllianceA != null && message.AllianceB != null) {
                        result = localizator.Localize("common-administrativeMessage-towerOccupied", message.AllianceNameA, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y, message.AllianceNameB);
                        break;
                    }

                    if (message.AllianceA != null) {
                        result = localizator.Localize("common-administrativeMessage-towerOccupied2", message.AllianceNameA, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y);
                        break;
                    }

                    result = localizator.Localize("common-administrativeMessage-towerOccupied3", message.AllianceNameB, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y);
                    break;

                case AdministrativeChatMessageType.TowerUpgraded:
                    result = localizator.Localize("common-administrativeMessage-towerUpgraded", message.AllianceNameA, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y, message.TowerLevel);
                    break;

                case AdministrativeChatMessageType.TowerSlotsAvailable:
                    result = localizator.Localize("common-administrativeMessage-towerSlotsAvailable");
                    break;

                case AdministrativeChatMessageType.WeeklyRatingUpdated:
                    result = localizator.Localize("common-administrativeMessage-weeklyRatingUpdated");
                    break;

                case AdministrativeChatMessageType.ResourceMinesAdded:
                    result = localizator.Localize("common-administrativeMessage-resourceMinesAdded");
                    break;

                case AdministrativeChatMessageType.ArtifactMinesAdded:
                    result = localizator.Localize("common-administrativeMessage-artifactMinesAdded");
                    break;

                case AdministrativeChatMessageType.TowersAdded:
                    result = localizator.Localize("common-administrativeMessage-towersAdded");
                    break;

                case AdministrativeChatMessageType.ChatBan:
                    // The ban text needs the administrator's note; without it the result is null.
                    UserNote administrator = message.UserId == null ? null : AppModel.UserNotes[message.UserId.Value];
                    string administratorName = administrator == null ? null : administrator.SectorName;
                    result = administratorName == null ? null : string.Format(localizator.Localize("common-administrativeMessage-chatBan"), administratorName, message.BanReason);
                    break;

                case AdministrativeChatMessageType.AllianceTournamentFlagReturned:
                    result = localizator.Localize("common-administrativeMessage-allianceTournamentFlagReturned");
                    break;

                case AdministrativeChatMessageType.AllianceTournamentEffectApplied:
                case AdministrativeChatMessageType.AllianceTournamentEffectSent:
                    // Both tournament effect types name alliance B and differ only in the template
                    // they use.
                    AllianceNote allianceB = message.AllianceB == null ? null : AppModel.AllianceNotes[message.AllianceB.Value];
                    string allianceBName = allianceB == null ? null : allianceB.Name;
                    string templateKey = message.Type == AdministrativeChatMessageType.AllianceTournamentEffectApplied ? "common-administrativeMessage-allianceTournamentEffectApplied" : "common-administrativeMessage-allianceTournamentEffectSent";
                    result = allianceBName == null ? null : string.Format(localizator.Localize(templateKey), allianceBName);
                    break;

                case AdministrativeChatMessageType.AllianceAchivementReceived:
                    if (message.AchievementTypeId != null) {
                        AllianceAchievementType achievement = StaticData.Current.AllianceData.GetAchievementType(message.AchievementTypeId.Value);

                        if (achievement != null) {
                            // Achievements listed as disabled in static data produce no text.
                            if (StaticData.Current.AllianceData.DisabledAchievementTypes == null || !StaticData.Current.AllianceData.DisabledAchievementTypes.Contains((int) achievement.TypeId)) {
                                result = localizator.Localize("common-administrativeMessage-allianceAchievementReceived", message.AllianceNameA, achievement.TextName.Value, message.AchievementLevel);
                            }
                        }
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Each alliance name comes from the message when present, otherwise from its loaded note.
        /// A referenced but unloaded note makes the whole result null, and an alliance with neither
        /// a name nor an id passes null to the template.
        /// </summary>
        private static string BuildDiplomaticRelationText(string text, AdministrativeChatMessage message) {
            if (message == null)
                throw new NullReferenceException("Message == null");

            string alliance1Name = null;
            string alliance2Name = null;

            if (!string.IsNullOrEmpty(message.AllianceNameA)) {
                alliance1Name = message.AllianceNameA;
            } else if (message.AllianceA != null) {
                AllianceNote alliance1Note = AppModel.AllianceNotes[message.AllianceA.Value];
                if (alliance1Note == null)
                    return null;
                alliance1Name = alliance1Note.Name;
            }

            if (!string.IsNullOrEmpty(message.AllianceNameB)) {
                alliance2Name = message.AllianceNameB;
            } else if (message.AllianceB != null) {
                AllianceNote alliance2Note = AppModel.AllianceNotes[message.AllianceB.Value];
                if (alliance2Note == null)
                    return null;
                alliance2Name = alliance2Note.Name;
            }

            return Localizer.Instance.Localize(text, alliance1Name, alliance2Name);
        }
    }
}
