/*
 * Asks the server to create the alliance city at the given map position. The command carries only
 * that position, expects no result data, and does no client-side validation.
 */
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class CreateAllianceCityCmd : AllianceCmd<CreateAllianceCityCmd.Input, Void>
    {
        public CreateAllianceCityCmd(MapPos pos)
        {
            const string cmd = "CreateCity";
            var input = new Input
            {
                Pos = pos
            };

            Init(cmd, input);
        }

        public class Input
        {
            [Json("p")]
            public MapPos Pos;
        }
    }
}
