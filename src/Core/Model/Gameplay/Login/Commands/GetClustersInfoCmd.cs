/*
 * Calls "GetClustersInfo" with no input or output; the caller decides whether errors show a popup.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class GetClustersInfoCmd : BaseAuthExtCmd<Void, Void>
    {
        public GetClustersInfoCmd(bool allowErrorPopup)
            : base("GetClustersInfo", allowErrorPopup)
        {
        }
    }
}
