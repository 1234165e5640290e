/*
 * Calls an arbitrary game-server method with a string payload and expects no result; success does
 * nothing further.
 */
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class CallGameServerCmd : GameCmdNoResult<string>
    {
        protected override void OnOk()
        {
        }

        public CallGameServerCmd(string method, string data)
        {
            Init(method, data);
        }
    }
}
