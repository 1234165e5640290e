/*
 * Gift request data that InitializeGiftsCmd sends to the server, with short JSON keys for the
 * sender, request id, creation time and sender social id.
 */
using Assets.Core.Model.Gameplay.Misc.FreeGifts;
using Json;

namespace Assets.Core.Model.Gameplay.Stats
{
    public class ClientGiftRequest
    {
        [JsonAttribute("f")]
        public string From = null;

        [JsonAttribute("r")]
        public string RequestId;

        [JsonAttribute("d")]
        public string CreatedTime;

        [JsonAttribute("s")]
        public string FromSocialId;
    }
}
