/*
 * Diplomacy model: a list of statuses, each linking another alliance id to a status type and a
 * free-text description.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class DiplomaticStatus
    {
        [Json("i")]
        public long AllianceId;
        [Json("s")]
        public DiplomaticStatusTypeId TypeId;
        [Json("d")]
        public string Description;
    }

    public class AllianceDiplomacyData
    {
        [Json("s")]
        public List<DiplomaticStatus> DiplomaticStatuses;
    }

}
