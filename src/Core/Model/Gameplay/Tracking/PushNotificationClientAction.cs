/*
 * Holds one client action on a push notification for JSON under one- and two-letter keys. It has
 * much the same fields as NotificationData, but the action is a PushNotificationClientActionId
 * rather than an int.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Tracking {
    public class PushNotificationClientAction {

        [Json.JsonAttribute("t")]
        public int PushNotificationTypeId;

        [Json.JsonAttribute("l")]
        public bool LocalNotification;

        [Json.JsonAttribute("a")]
        public PushNotificationClientActionId ActionId;

        [Json.JsonAttribute("d")]
        public DateTime? ReceivingDate;

        [Json.JsonAttribute("gi")]
        public int? GroupId;

        [Json.JsonAttribute("dt")]
        public int? DeeplinkTarget;

        [Json.JsonAttribute("ds")]
        public int? DeeplinkSource;
    }

}
