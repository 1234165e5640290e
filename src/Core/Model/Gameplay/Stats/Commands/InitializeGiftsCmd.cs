/*
 * Sends the client's gift requests to the server and replaces the user's whole free-gift state
 * with the FreeGiftsInfo returned in Output. No local change is made before the reply arrives.
 */
using Assets.Core.Model.Gameplay.Misc.FreeGifts;
using Assets.Core.Model.Network.GameServer;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Stats.Commands
{
    public class InitializeGiftsCmd : UserEditCmd<InitializeGiftsCmd.Input, InitializeGiftsCmd.Output>
    {
        public InitializeGiftsCmd(List<ClientGiftRequest> giftRequests)
        {
            const string name = "InitializeGifts";
            var input = new Input { GiftRequests = giftRequests };
            Init(name, input);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // Assigns the server object directly, so any local gift changes are discarded.
            user.Stats.FreeGifts = output.GiftInfo;
        }

        public class Input
        {
            [JsonAttribute("g")]
            public List<ClientGiftRequest> GiftRequests;
        }

        public class Output
        {
            [JsonAttribute("g")]
            public FreeGiftsInfo GiftInfo;
        }
    }
}
