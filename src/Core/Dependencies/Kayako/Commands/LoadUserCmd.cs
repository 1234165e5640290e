using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Kayako;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Json;
using KayakoRestApi.Core.Tickets;
using KayakoRestApi.Core.Users;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public class LoadUserCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly Input _input;

        /// <summary>
        /// Settings and the user are read on the calling thread. The nickname stays null when
        /// AppModel is not active, and DeviceOSId.None becomes a null device type.
        /// </summary>
        public LoadUserCmd(ISupport support, string appId, string lang, string guid, string userId = null) : base("LoadUser")
        {
            DeviceData device = AppModel.Settings.Device;
            DeviceOSId deviceOsType = device == null ? DeviceOSId.None : device.DeviceType;
            string nickName = null;
            if (AppModel.IsActive)
            {
                using (UserReadGuard user = AppModel.ReadUser())
                {
                    nickName = user.Sector.Name;
                }
            }

            _support = support;
            // please note that parameters must be NOT NULL
            _input = new Input
            {
                Guid = guid,
                UserId = userId,
                Token = (device == null) ? null : device.PushNotificationsToken,
                DeviceType = (deviceOsType == DeviceOSId.None) ? null : (int?)deviceOsType,
                Nickname = nickName,
                AppId = appId,
                Language = lang
            };
        }

        /// <summary>
        /// Serialized with these short keys as the GetUser argument, so renaming a JsonAttribute
        /// changes the request.
        /// </summary>
        public class Input
        {
            // device guid
            [JsonAttribute("guid")]
            public string Guid;

            // user id
            [JsonAttribute("um")]
            public string UserId;

            // push notification token
            [JsonAttribute("token")]
            public string Token;

            // device type
            [JsonAttribute("type")]
            public int? DeviceType;

            // nickname
            [JsonAttribute("nick")]
            public string Nickname;

            // app id
            [JsonAttribute("appid")]
            public string AppId;

            // language id
            [JsonAttribute("lang")]
            public string Language;
        }

        protected override void Action()
        {
            if (_support == null)
            {
                return;
            }
            UserData userData = _support.Client.User.GetUser(_input.ToJsonStr());
            // The user is stored first because the ticket query needs its user and department ids.
            _support.UpdateUser(userData);

            List<Ticket> tickets = _support.Client.Ticket.GetTickets(userData.UserId, userData.DepartmentId);
            // UpdateUnread runs before UpdateTickets so IsRead is already set when the list is
            // handed on.
            AppModel.MainThread.DispatchOrEnqueue("Kayako.UpdateTickets", () =>
            {
                UpdateUnread(tickets);
                _support.UpdateTickets(tickets);
            });
        }

        /// <summary>
        /// Rebuilds the known map from the current tickets only, so tickets no longer listed drop
        /// out. A new ticket is recorded with its current last post and is not counted. A ticket
        /// with no last post is skipped.
        /// </summary>
        private void UpdateUnread(IEnumerable<Ticket> tickets)
        {
            if (tickets == null)
            {
                return;
            }
            // load known info, compare to list
            Dictionary<int, int> known = AppModel.Settings.KnownPostsIds;
            var knownPostIds = new Dictionary<int, int>();
            int unreadCount = 0;
            foreach (Ticket t in tickets)
            {
                if (known.ContainsKey(t.Id))
                {
                    // A ticket counts as read when its last post is the known one or was not
                    // written by an administrator. For example, known 40 and a last post 42 from
                    // staff makes it unread.
                    t.IsRead = t.LastPost.Id == known[t.Id] || !t.LastPost.IsAdministrator;
                    if (!t.IsRead)
                    {
                        unreadCount++;
                    }
                    // The old known id is kept even when unread, so the ticket stays unread until
                    // the map is updated elsewhere.
                    knownPostIds.Add(t.Id, known[t.Id]);
                }
                else
                {
                    if (t.LastPost == null)
                        continue;
                    knownPostIds.Add(t.Id, t.LastPost.Id);
                }
            }
            AppModel.Settings.KnownPostsIds = knownPostIds;
            _support.UpdateUnreadCount(unreadCount);
        }
    }
}
