/*
 * Game-server command that reports the user's push notification actions together with their
 * notification settings. Before sending, receiving dates are moved from the device clock to server
 * time. Success is ignored, and errors are logged unless the request was aborted on purpose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Gameplay.Tracking
{
    public class LogNotificationClientActionsCmd : GameCmdNoResult<LogNotificationClientActionsCmd.Input>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LogNotificationClientActionsCmd(List<PushNotificationClientAction> actions)
        {
            // The user handle is only needed while reading settings and is disposed before the log
            // line runs.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Offset of the device clock ahead of server time.
                var diff = DateTime.UtcNow - AppModel.ServerTime.UtcNow;

                foreach (var action in actions.Where((action) => action.ReceivingDate.HasValue))
                {
                    // Changes the caller's action objects in place. With a device clock at 12:05
                    // and a server clock at 12:00, a receipt at 12:04 becomes 11:59.
                    action.ReceivingDate = (action.ReceivingDate ?? default(DateTime)) - diff;
                }

                // Settings stay null when the user has no notification data.
                var notificationsSettings = user.RawGameData.UnityNotificationData != null ? user.RawGameData.UnityNotificationData.NotificationSettings : null;
                const string tag = "UnityNotificationManager.LogNotificationClientActions";
                var input = new Input()
                {
                    Actions = actions,
                    Settings = notificationsSettings,
                };
                Init(tag, input);
            }
            Log.InfoFormat("Tracking {0} notifications", actions.Count);
        }

        protected override void OnOk()
        {
        }

        protected override void OnError(FaultDto dto)
        {
            // Aborted requests are not reported; the message adds the raw error count and a fixed
            // 3.
            if (!ExplicitlyAborted)
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto,  GameServerConnectionStatus.ErrorsInRaw, 3);
        }

        public class Input
        {
            [JsonAttribute("a")]
            public List<PushNotificationClientAction> Actions;
            [JsonAttribute("s")]
            public Dictionary<int, int> Settings;
        }
    }
}
