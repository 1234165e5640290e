using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Loads another player's game data for their character and inventory screen; the caller
    /// reads it from the response.
    /// </summary>
    public class GetUserGameDataCmd : GameCmd<long, GetUserGameDataCmd.Output>
    {
        public GetUserGameDataCmd(long userId)
        {
            Init("GetUserGameData", userId);
        }

        protected override void OnOk(Output result)
        {
        }

        public class Output
        {
            [Json("g")]
            public UserGameData GameData;
        }
    }
}
