/*
 * Groups that notification settings are sorted into, numbered in declaration order from Sector 0
 * to Virality 6.
 */
#region

using System;
using UnityEngine;

#endregion

namespace Assets.Core.Model.Gameplay.Misc {
    [Serializable]
    public enum NotificationSettingsGroup {
        Sector,
        Alliance,
        MessagesAndCaravans,
        Reinforcement,
        Attacts,
        Towers,
        Virality,
    }
}
