/*
 * One journal entry: a client-side sequence id, a revision, and one slot per alliance help event
 * type, of which GetEvent returns the first that is set.
 */
using Assets.Core.Model.Gameplay.Alliances.Help.JournalEvents;

namespace Assets.Core.Model.Gameplay.Journal
{
    public class JournalRecord
    {
        [Json.Json("c")]
        public long ClientId;
        [Json.Json("r")]
        public long Revision;
        [Json.Json("e3")]
        public JuEventAllianceHelpApproveUserRequest ApproveUserRequest;
        [Json.Json("e4")]
        public JuEventAllianceHelpRejectUserRequest RejectUserRequest;
        [Json.Json("e6")]
        public JuEventAllianceHelpRespondAttackTarget RespondAttackTarget;
        [Json.Json("e7")]
        public JuEventAllianceHelpRespondBuildingTarget RespondBuildingTarget;
        [Json.Json("e9")]
        public JuEventAllianceHelpConfirmResources ConfirmResources;
        [Json.Json("e10")]
        public JuEventAllianceHelpUpdateResponsesGiven UpdateResponsesGiven;

        /// <summary>
        /// Checks the slots in a fixed order (e3, e4, e6, e7, e9, e10), so if several are set the
        /// earliest wins. It returns null when none is set, which JournalManager logs as an error.
        /// </summary>
        public IJournalEvent GetEvent()
        {
            if (ApproveUserRequest != null)
                return ApproveUserRequest;
            if (RejectUserRequest != null)
                return RejectUserRequest;
            if (RespondAttackTarget != null)
                return RespondAttackTarget;
            if (RespondBuildingTarget != null)
                return RespondBuildingTarget;
            if (ConfirmResources != null)
                return ConfirmResources;
            if (UpdateResponsesGiven != null)
                return UpdateResponsesGiven;
            return null;
        }
    }
}
