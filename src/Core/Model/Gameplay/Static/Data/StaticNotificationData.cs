/*
 * Maps a JSON dictionary of notification settings groups keyed by int; each group lists
 * notification type ids and carries a localized group name.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticNotificationData
    {
        [Json.Json("n")]
        public Dictionary<int, NotificationSettingsGroupData> NotificationSettings;
    }

    public class NotificationSettingsGroupData
    {
        [Json.Json("n")]
        public List<int> NotificationTypes;

        [Json.Json("g")]
        public LocalizedText GroupName;
    }
}
