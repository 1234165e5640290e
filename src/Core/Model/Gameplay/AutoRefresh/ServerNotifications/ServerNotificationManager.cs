using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Alliances.Commands;

namespace Assets.Core.Model.Gameplay.AutoRefresh.ServerNotifications
{
    /// <summary>
    /// Acts on the notifications the server sends through the chat stream.
    /// </summary>
    public class ServerNotificationManager
    {
        /// <summary>
        /// An alliance notification means the alliance or its city changed on the server, so the
        /// alliance is refreshed once for the whole batch.
        /// </summary>
        public void ProcessNotifications(List<ServerNotification> notifications)
        {
            if (notifications.Any(n => n.AllianceNotifications != null && n.AllianceNotifications.Count > 0))
                new AllianceRefreshCmd().Execute();
        }
    }
}
