/*
 * Sends a notification-settings save to the game server under the Settings analytics category.
 * Once the server replies OK, it copies what was sent into the local user's notification model.
 * Each constructor fills only one of the two Input dictionaries, so the other stays null, both in
 * the request and when handed on in OnOk.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Misc
{
    public class SetNotificationSettingsCmd : GameCmdNoResult<SetNotificationSettingsCmd.Input>
    {
        private readonly Input _input;

        public SetNotificationSettingsCmd(Dictionary<int, int> settings)
        {
            EventCategory = EventCategory.Settings;

            var input = new Input();
            input.Settings = settings;
            _input = input;
            Init("UnityNotificationManager.SaveSettings", _input);
        }

        public SetNotificationSettingsCmd(Dictionary<int, bool> internalSettings)
        {
            EventCategory = EventCategory.Settings;

            var input = new Input();
            input.InternalSettings = internalSettings;
            _input = input;
            Init("UnityNotificationManager.SaveSettings", _input);
        }

        /// <summary>
        /// Runs after a successful reply. Both Save calls receive the Input fields exactly as sent,
        /// so one argument is null for any command built by a single constructor. The edit guard is
        /// disposed when the using block ends.
        /// </summary>
        protected override void OnOk()
        {
            using (var userEditGuard = AppModel.EditUser())
            {
                userEditGuard.Notifications.SaveSettings(_input.Settings);
                userEditGuard.Notifications.SaveInternalSettings(_input.InternalSettings);
            }
        }

        public class Input
        {
            /// <summary>
            /// "s" and "g" are the JSON key names these fields are serialized under.
            /// </summary>
            [JsonAttribute("s")]
            public Dictionary<int, int> Settings;

            [JsonAttribute("g")]
            public Dictionary<int, bool> InternalSettings;
        }
    }
}
