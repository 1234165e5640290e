/*
 * JSON payload naming a trading offer by its id and its owner's id.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Units.Payloads
{
    public class TradingOfferPayload
    {
        [Json("i")]
        public long OfferOwnerId;
        [Json("o")]
        public long OfferId;
    }
}
