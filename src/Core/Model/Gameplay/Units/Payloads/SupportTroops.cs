/*
 * Pairs a troop group with its owning user's id for JSON serialization.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Units.Payloads
{
    public class SupportTroops
    {
        [Json("o")]
        public long OwnerUserId;

        [Json("t")]
        public Troops.Troops Troops;
    }
}
