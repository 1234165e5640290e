using System;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.Normalization
{
    /// <summary>
    /// The alliance bonus to resource production in effect from Time on.
    /// </summary>
    public class HistoryItem
    {
        [Json("t")]
        public DateTime Time;

        [Json("r")]
        public Resources ResourcesProductionBonus;
    }
}
