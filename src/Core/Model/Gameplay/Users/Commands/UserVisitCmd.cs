/*
 * Sends the VisitUser2 command for the user described by a note, using the note's id as input and
 * its segment id. On success only the alliance note is merged into the shared store. The user id,
 * social data and game data stay in Output for the caller.
 */
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using JsonAttribute = Json.JsonAttribute;

namespace Assets.Core.Model.Gameplay.Users.Commands
{
    public class UserVisitCmd : GameCmd<long, UserVisitCmd.Output>
    {
        public UserVisitCmd(UserNote note)
        {
            // The note must be non-null, since its Id and SegmentId are read at construction.
            Init("VisitUser2", note.Id).SetSegment(note.SegmentId);
        }

        protected override void OnOk(Output result)
        {
            AppModel.AllianceNotes.Update(result.AllianceNote);
        }

        public class Output
        {
            [JsonAttribute("i")]
            public long UserId;
            [JsonAttribute("s")]
            public UserSocialData SocialData;
            [JsonAttribute("g")]
            public UserGameData GameData;
            [JsonAttribute("a")]
            public AllianceNote AllianceNote;
        }
    }
}
