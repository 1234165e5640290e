/*
 * Holds one notification record for JSON, keyed mostly by the field names. Some keys differ from
 * their fields: isLocal uses "IsLocal", Date uses "SendingDate" and DeeplinkTargetForm uses
 * "TargetForm".
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Tracking {
    public class NotificationData {

        [Json.JsonAttribute("Id")]
        public string Id;

        [Json.JsonAttribute("IsLocal")]
        public bool isLocal;

        [Json.JsonAttribute("TypeId")]
        public int TypeId;

        [Json.JsonAttribute("Action")]
        public int Action;

        [Json.JsonAttribute("ReceivingDate")]
        public DateTime? ReceivingDate;

        [Json.JsonAttribute("IsFailed")]
        public bool IsFailed;

        [Json.JsonAttribute("SendingDate")]
        public DateTime? Date;

        /// <summary>
        /// GroupId and the deeplink fields are nullable, so readers must handle no value.
        /// </summary>
        [Json.JsonAttribute("GroupId")]
        public int? GroupId;

        [Json.JsonAttribute("TargetForm")]
        public int? DeeplinkTargetForm;

        [Json.JsonAttribute("Source")]
        public int? DeeplinkSource;
    }
}
