/*
 * Renames an alliance, sending both the full and the short name. The request is routed to the
 * current user's segment from UserNotes, not to the alliance's segment. No local edits are defined
 * here.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceRenameCmd : UserEditCmd<AllianceRenameCmd.Input, Void>
    {
        public class Input
        {
            [JsonAttribute("i")]
            public long AllianceId;
            [JsonAttribute("n")]
            public string NewName;
            [JsonAttribute("s")]
            public string NewShortName;
        }

        public AllianceRenameCmd(long allianceId, string name, string shortName)
        {
            EventCategory = EventCategory.Alliance;
            Init("Alliance.Rename", new Input
            {
                AllianceId = allianceId,
                NewName = name,
                NewShortName = shortName
            }).SetSegment(AppModel.UserNotes[AppModel.UserId].SegmentId);
        }
    }
}
