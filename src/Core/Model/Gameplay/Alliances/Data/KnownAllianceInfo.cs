/*
 * Describes one known alliance: the other alliance's id plus separate objects for its initiating,
 * active and terminating states. The initiating and active states store a type with an optional
 * date, and the initiating state also has a cancelling flag.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class KnownAllianceStateInitiating
    {
        [Json("t")]
        public KnownAllianceType Type;
        [Json("d")]
        public DateTime? InitiatedDate;
        [Json("c")]
        public bool Cancelling;
    }

    public class KnownAllianceStateActive
    {
        [Json("t")]
        public KnownAllianceType Type;
        [Json("d")]
        public DateTime? ActivatedDate;
    }

    /// <summary>
    /// Unlike the other two states, its date is not nullable. It also names the terminating
    /// alliance and carries confirmed and cancelling flags.
    /// </summary>
    public class KnownAllianceStateTerminating
    {
        [Json("d")]
        public DateTime TerminationDate;
        [Json("t")]
        public long TerminatorAllianceId;
        [Json("c")]
        public bool Confirmed;
        [Json("b")]
        public bool Cancelling;
    }

    public class KnownAlliance
    {
        [Json("a")]
        public long AllianceId;
        [Json("i")]
        public KnownAllianceStateInitiating InitiatingState;
        [Json("c")]
        public KnownAllianceStateActive ActiveState;
        [Json("d")]
        public KnownAllianceStateTerminating TerminatingState;
    }
}
