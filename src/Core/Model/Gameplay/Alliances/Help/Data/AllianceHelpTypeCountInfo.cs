using System;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// How many requests of a kind the player created on ActualDate.
    /// </summary>
    public class AllianceHelpTypeCountInfo
    {
        [Json("t")]
        public AllianceHelpRequestTypeId TypeId;

        [Json("d")]
        public DateTime ActualDate;

        [Json("c")]
        public int Count;
    }
}
