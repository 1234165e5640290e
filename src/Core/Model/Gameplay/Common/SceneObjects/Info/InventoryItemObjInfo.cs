using System;
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects.Info
{
    public class InventoryItemObjInfo
    {
        [Json.Json("i")] public DateTime IssueTime;
        /// <summary>
        /// Nullable here, unlike GemObjInfo, which uses -1 as its default.
        /// </summary>
        [Json.Json("s")] public int? SlotId;
        [Json.Json("e")] public bool Sealed;
        [Json.Json("m")] public int MinUserLevel;

        /// <summary>
        /// base attack bonus without perks
        /// </summary>
        [Json.Json("a")] public double BaseAttackBonus;
        /// <summary>
        /// base defense bonus withour perks
        /// </summary>
        [Json.Json("d")] public double BaseDefenseBonus;
    }
}
