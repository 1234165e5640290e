using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// Another member's help request as the alliance sees it. Only one of the Info fields is set,
    /// by the kind of request.
    /// </summary>
    public class AllianceHelpRequest
    {
        [Json("i")]
        public long Id;

        [Json("u")]
        public long UserId;

        [Json("t")]
        public AllianceHelpRequestTypeId TypeId;

        [Json("s")]
        public string Description;

        [Json("c")]
        public DateTime RequestTime;

        [Json("v")]
        public DateTime? ValidUntil;

        [Json("n")]
        public int ResponsesCount;

        [Json("r")]
        public List<long> RespondedUserIds;

        [Json("b")]
        public AllianceHelpObjBuildingInfo BuildingInfo;

        [Json("o")]
        public AllianceHelpObjResourcesInfo ResourcesInfo;

        [Json("a")]
        public AllianceHelpObjAttackInfo AttackInfo;

        [JsonSkip]
        public AllianceHelpRequestType Type
        {
            get { return StaticData.Current.AllianceData.AllianceHelpRequestTypes.Find(t => t.TypeId == TypeId); }
        }
    }
}
