/*
 * JSON payload for a caravan trade, holding the caravan count and speed, the resources carried and
 * a drawing part.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Technologies;
using Json;

namespace Assets.Core.Model.Gameplay.Units.Payloads
{
    public class TradingPayload
    {
        [Json("c")]
        public int NumberOfCaravans;

        [Json("s")]
        public double CaravanSpeed;

        [Json("r")]
        public Resources Resources;

        [Json("d")]
        public DrawingPart DrawingPart;

        public bool IsEqual(TradingPayload p)
        {
            // Equality is decided by comparing the serialized JSON text of both payloads, so any
            // field difference that shows up in the JSON makes them unequal.
            return JsonMain.ToJsonStr(this, false) ==
                   JsonMain.ToJsonStr(p, false);
        }
    }
}
