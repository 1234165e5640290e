/*
 * Known-alliance state of an alliance: a proposal with a type and date, the list of known
 * alliances, and requests that each name a source alliance id, a type and a date.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class KnownAllianceData : IUpdatable<KnownAllianceData>
    {
        [Json("p")]
        public KnownAllianceProposal Proposal;
        [Json("k")]
        public List<KnownAlliance> KnownAlliances;
        [Json("r")]
        public List<KnownAllianceRequest> KnownAllianceRequests;

        #region Update

        /// <summary>
        /// Replaces the three fields with other's objects by reference and queues no events, so no
        /// listener is told of changes from here.
        /// </summary>
        public void Update(UserEditGuard user, KnownAllianceData other)
        {
            Proposal = other.Proposal;
            KnownAlliances = other.KnownAlliances;
            KnownAllianceRequests = other.KnownAllianceRequests;
        }

        public int CalcHash()
        {
            return 0;
        }
        #endregion
    }

    public class KnownAllianceProposal
    {
        [Json("t")]
        public KnownAllianceType Type;
        [Json("d")]
        public DateTime Date;
    }

    public class KnownAllianceRequest
    {
        [Json("a")]
        public long FromAllianceId;
        [Json("t")]
        public KnownAllianceType Type;
        [Json("d")]
        public DateTime Date;
    }
}
