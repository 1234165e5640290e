/*
 * Sends a list of defensive object ids and a buy type to the server under the SaveScene method,
 * with no result body expected.
 */
using System.Collections.Generic;

using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Network.GameServer;

using Json;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class UpgradeDefensiveObjectCmd : UserEditCmd<UpgradeDefensiveObjectCmd.Input, Void>
    {
        public UpgradeDefensiveObjectCmd(List<long> defensiveObjectsIds, int buyTypeId)
        {
            EventCategory = EventCategory.Buildings;

            Init("SaveScene", new Input
            {                
                DefensiveObjectsIds = defensiveObjectsIds,
                BuyTypeId = buyTypeId
            });
        }

        /// <summary>
        /// Adds no checks of its own before the request.
        /// </summary>
        protected override void Validate(UserReadGuard user, Input input)
        {            
        }

        public class Input
        {                        
            [JsonAttribute("o")]public List<long> DefensiveObjectsIds;
            [JsonAttribute("l")] public int BuyTypeId;            
        }       
    }
}
