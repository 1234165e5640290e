/*
 * Carries a notification's type, id, finish time and localization key. All four are set once in
 * the constructor and are exposed through properties with private setters.
 */
using Assets.Core.Model.Gameplay.Misc;
using System;

namespace Assets.Core.Model.Common.Notifications
{
    public class NotificationDescription
    {
        public NotificationDescription(NotificationTypeId typeId, int id, DateTime finishTime, string localizationKey)
        {
            TypeId = typeId;
            Id = id;
            FinishTime = finishTime;
            LocalizationKey = localizationKey;
        }

        public NotificationTypeId TypeId { get; private set; }

        public int Id { get; private set; }

        public DateTime FinishTime { get; private set; }

        public string LocalizationKey { get; private set; }
    }
}
