/*
 * Permission bit flags, one bit each from 0x01 to 0x40; None = 0 grants nothing.
 */
using System;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    [Flags]
    public enum AlliancePermissionType
    {
        None = 0x00,

        Diplomatic = 0x01,
        Statistics = 0x02,
        Antigen = 0x04,
        AllianceBoard = 0x08,
        ChatModerator = 0x10,
        AllianceCity = 0x20,
        AttackHelpRequests = 0x40,

        /// <summary>
        /// All is the union 0x7F, so any new bit must also be ORed in here or All will not include
        /// it.
        /// </summary>
        All = Diplomatic | Statistics | Antigen | AllianceBoard | ChatModerator | AllianceCity | AttackHelpRequests,
    }
}
