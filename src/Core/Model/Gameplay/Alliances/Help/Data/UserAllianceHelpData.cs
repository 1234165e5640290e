using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// The player's side of alliance help: own requests, the building levels already asked for,
    /// how many requests were made today by kind and how many responses were given on
    /// ResponsesGivenCountActualDate.
    /// </summary>
    public class UserAllianceHelpData
    {
        [Json("r")]
        public List<UserAllianceHelpRequest> Requests;

        [Json("n")]
        public long NextPersonalId;

        [Json("b")]
        public List<AllianceHelpBuildingShortInfo> LastRequestedBuildingsLevels;

        [Json("c")]
        public List<AllianceHelpTypeCountInfo> RequestsCountByTypeByDate;

        [Json("g")]
        public int ResponsesGivenCount;

        [Json("d")]
        public DateTime? ResponsesGivenCountActualDate;
    }
}
