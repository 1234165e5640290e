/*
 * Requests an upgrade of one city technology. It sends the city id read from the current user
 * model together with the technology id.
 */
using System;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class UpgradeTechnologyCmd : AllianceCmd<UpgradeTechnologyCmd.Input>
    {
        public UpgradeTechnologyCmd(int technologyId)
        {
            long? allianceCityId;
            // The read guard is released before Init. If the user has no city id, the constructor
            // throws ArgumentException instead of building a request.
            using (var user = AppModel.ReadUser())
            {
                allianceCityId = user.Alliance.City.Id;
            }
            if (!allianceCityId.HasValue)
                throw new ArgumentException("User ha no alliance city!");

            Init("AllianceCity.UpgradeTechnology", new Input
            {
                AllianceCityId = allianceCityId.Value,
                TechnologyId = technologyId
            });
        }

        public class Input
        {
            [Json("c")]
            public long AllianceCityId;

            [Json("t")]
            public int TechnologyId;
        }
    }
}
