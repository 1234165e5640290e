using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Notifications;
using Json;

namespace Assets.Core.Model.Gameplay.AutoRefresh.ServerNotifications
{
    /// <summary>
    /// A notification the server sends as the JSON text of a message in a notification room of
    /// the chat stream. Either list may be absent.
    /// </summary>
    public class ServerNotification
    {
        /// <summary>
        /// Changes of the user's alliance or its city; each may also become a line of the
        /// alliance chat.
        /// </summary>
        [Json("a")] public List<AllianceNotification> AllianceNotifications;

        /// <summary>
        /// Things the server asks this user's client to do.
        /// </summary>
        [Json("u")] public List<UserNotificationType> UserNotifications;
    }
}
