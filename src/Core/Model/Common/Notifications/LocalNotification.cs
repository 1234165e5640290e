/*
 * Holds a locally scheduled notification, serialized with short JSON keys. The enum type is stored
 * as an int.
 */
using System;
using Assets.Core.Model.Gameplay.Misc;
using Json;

namespace Assets.Core.Model.Common.Notifications
{
    public class LocalNotification
    {
        [Json("i")]
        public int Id;

        [Json("t")]
        public int TypeId;

        [Json("u")]
        public long UserId;

        [Json("k")]
        public DateTime Time;

        public LocalNotification() { }

        public LocalNotification(int id, NotificationTypeId typeId, DateTime time) {
            Id = id;
            TypeId = (int)typeId;
            // Taken from the current user at construction time, not passed in.
            UserId = AppModel.UserId;
            Time = time;
        }
    }
}
