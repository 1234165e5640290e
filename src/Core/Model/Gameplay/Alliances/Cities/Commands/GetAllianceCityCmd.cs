/*
 * Requests an alliance city's location from the server for a given alliance, routed to the given
 * segment. The segment is set on the command rather than placed in the input. KnownRevision is
 * sent so the revision the client already holds goes with the request.
 */
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class GetAllianceCityCmd : GameCmd<GetAllianceCityCmd.Input, Location>
    {
        public GetAllianceCityCmd(long allianceId, int segment, long knownRevision)
        {
            const string cmd = "GetAllianceCity";

            var input = new Input
            {
                AllianceId = allianceId,
                KnownRevision = knownRevision
            };

            Init(cmd, input)
                .SetSegment(segment);
        }

        /// <summary>
        /// The returned Location is not applied to the model here.
        /// </summary>
        protected override void OnOk(Location result)
        {
        }

        public class Input
        {
            [Json("c")]
            public long AllianceId;
            
            [Json("r")]
            public long KnownRevision;
        }
    }
}
