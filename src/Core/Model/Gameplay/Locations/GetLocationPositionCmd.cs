/*
 * Game command GetLocationPosition, which sends a tower number and receives X and Y as doubles.
 * OnOk changes no model state, leaving the coordinates to code that reads the command's result.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Locations
{
    public class GetLocationPositionCmd : GameCmd<GetLocationPositionCmd.Input, GetLocationPositionCmd.Output>
    {
        public GetLocationPositionCmd(int towerNumber)
        {
            const string cmd = "GetLocationPosition";
            var input = new Input { TowerNumber = towerNumber };
            Init(cmd, input);
        }

        protected override void OnOk(Output result)
        {
        }

        public class Input
        {
            [Json.Json("n")]
            public int TowerNumber;
        }

        public class Output
        {
            [Json.Json("x")]
            public double X;
            [Json.Json("y")]
            public double Y;
        }
    }
}
