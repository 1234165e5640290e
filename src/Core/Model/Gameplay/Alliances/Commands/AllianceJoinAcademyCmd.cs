/*
 * Joins an alliance academy picked from an alliance note, sending the note's id and routing to its
 * segment. A successful reply is reported to advertising as the join-or-create-alliance event.
 * Nothing else in the user state is edited here.
 */
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceJoinAcademyCmd : GameCmdNoResult<AllianceJoinAcademyCmd.Input>
    {
        public class Input
        {
            [JsonAttribute("i")]
            public long AllianceId;
        }

        public AllianceJoinAcademyCmd(AllianceNote note)
        {
            EventCategory = EventCategory.Alliance;
            Init("Alliance.JoinAcademy", new Input {AllianceId = note.Id}).SetSegment(note.SegmentId);
        }

        protected override void OnOk()
        {
            AppModel.Advertising.Report(EAdvertisingEvent.JoinOrCreateAlliance);
        }
    }
}
