using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// One of the player's own help requests. PersonalRequestId is given by the client when the
    /// request is made; Id comes from the server. Only one of the Info fields is set, by the kind
    /// of request.
    /// </summary>
    public class UserAllianceHelpRequest
    {
        [Json("i")]
        public long Id;

        [Json("p")]
        public long PersonalRequestId;

        [Json("t")]
        public AllianceHelpRequestTypeId TypeId;

        [Json("st")]
        public AllianceHelpRequestState State;

        [Json("im")]
        public bool Important;

        [Json("s")]
        public string Description;

        [Json("c")]
        public DateTime RequestTime;

        [Json("v")]
        public DateTime? ValidTill;

        [Json("n")]
        public int ResponsesCount;

        [Json("r")]
        public List<long> RespondedUserIds = new List<long>();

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
