/*
 * Asks the server to join a random academy. It sends no input and defines no local edits here.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceJoinRandomAcademyCmd : UserEditCmd<Void>
    {
        public AllianceJoinRandomAcademyCmd()
        {
            EventCategory = EventCategory.Alliance;
            Init("Alliance.JoinRandomAcademy");
        }
    }
}
