/*
 * Sends "Logoff" with no input or output and allows the error popup on failure.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class LogoffCmd : BaseAuthExtCmd<Void, Void>
    {
        public LogoffCmd() : base("Logoff", true)
        {
        }
    }
}
