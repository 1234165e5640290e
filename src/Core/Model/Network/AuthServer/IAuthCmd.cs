/*
 * A command exposing its auth request and response, plus a string tag inherited from ICmd.
 */
using Assets.Core.Model.Network.GameServer.Utils;

namespace Assets.Core.Model.Network.AuthServer
{
    public interface IAuthCmd : ICmd
    {
        AuthRequest Request { get; }

        AuthResponse Response { get; }
    }
}
