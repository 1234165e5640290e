/*
 * Three notification states, each tied by a LocKey attribute to its localization key. Enabled is
 * set to 0, so a default value reads as Enabled; EnabledWithoutSound is 1 and Disabled is 2.
 */
#region

using System;
using Assets.Core.Model.Utils.Attributes;
using JetBrains.Annotations;
using UnityEngine;

#endregion

namespace Assets.Core.Model.Gameplay.Misc {
    [Serializable, MustBeLocalized]
    public enum NotificationState {
        [LocKey("NOTIFICATION_STATE_ENABLED")]
        Enabled = 0,
        [LocKey("NOTIFICATION_STATE_ENABLED_WITHOUT_SOUND")]
        EnabledWithoutSound,
        [LocKey("NOTIFICATION_STATE_DISABLED")]
        Disabled
    }
}
