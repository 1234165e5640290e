using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// Static data of one kind of help request: how many a player may have open at once and the
    /// durations to choose from (none for kinds that last as long as their object).
    /// </summary>
    public class AllianceHelpRequestType
    {
        [Json("t")]
        public AllianceHelpRequestTypeId TypeId;

        [Json("m")]
        public int MaxSimultaneousRequestsCount;

        [Json("d")]
        public List<int> DurationHours;
    }
}
