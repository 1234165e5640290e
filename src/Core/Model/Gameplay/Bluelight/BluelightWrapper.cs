/*
 * Adds and removes obtained bonus ids on one bluelight state, found by event id in the user's
 * bluelight data. Each method walks the same guard chain: data present, dictionary present, id
 * present, bonus list present. Any missing link returns false without changing anything.
 */
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Bluelight {
    public class BluelightWrapper : BluelightWrapperReadOnly {
        public BluelightWrapper(User user) : base(user) {
        }

        /// <summary>
        /// True only when the id was found in the state's obtained list and taken out. Commands use
        /// the result to decide whether OnChanged fires and whether Undo re-adds it.
        /// </summary>
        public bool RemoveBonus(long id, BlackMarketItemId bonusId) {
            if (!HasData) {
                return false;
            }

            if (BluelightData.BluelightByEventIds == null) {
                return false;
            }

            if (!BluelightData.BluelightByEventIds.ContainsKey(id)) {
                return false;
            }

            var bState = BluelightData.BluelightByEventIds[id];
            if (bState.ObtainedBonusIds == null) {
                return false;
            }

            return bState.ObtainedBonusIds.Remove((int) bonusId);
        }

        public bool AddBonus(long id, BlackMarketItemId bonusId) {
            if (!HasData) {
                return false;
            }

            if (BluelightData.BluelightByEventIds == null) {
                return false;
            }

            if (!BluelightData.BluelightByEventIds.ContainsKey(id)) {
                return false;
            }

            var bState = BluelightData.BluelightByEventIds[id];
            if (bState.ObtainedBonusIds == null) {
                return false;
            }

            // List.Add appends without checking for an existing entry, so the result is true
            // whenever the guards pass.
            bState.ObtainedBonusIds.Add((int) bonusId);
            return true;
        }
    }
}
