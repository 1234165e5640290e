/*
 * Combinable target flags: each member is a single bit, so User | Tower gives 5, and None means no
 * target.
 */
using System;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    [Flags]
    public enum EffectTargetTypeId
    {
        None = 0,
        User = 1,
        MineLocation = 2,
        Tower = 4,
        FriendUser = 8,
        EnemyUser = 16, // 0x00000010
    }
}
