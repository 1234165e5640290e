/*
 * Asks the server to upgrade the alliance city; it sends no input and expects alliance resources
 * back.
 */
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class UpgradeCityCmd : AllianceCmd<Void, AllianceResources>
    {
        public UpgradeCityCmd()
        {
            Init("UpgradeCity", null);
        }
    }
}
