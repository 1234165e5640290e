/*
 * Serializable notification state: last-sent times keyed by an int type id, plus the two settings
 * maps, each stored under a short JSON key.
 */
using System;
using System.Collections.Generic;
using Json;
using UnityEngine;

namespace Assets.Core.Model.Gameplay.Misc
{
    public class UnityNotificationData
    {
        [JsonAttribute("s")]
        public Dictionary<int, DateTime> MessagesLastSentDateByTypes;

        [JsonAttribute("m")]
        public Dictionary<int, int> NotificationSettings;

        [JsonAttribute("g")]
        public Dictionary<int, bool> InternalNotificationSettings;
    }
}
