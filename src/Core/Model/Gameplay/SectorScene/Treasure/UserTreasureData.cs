/*
 * Serialized treasure state: the box id counter, box quantities for the user and for friends,
 * per-kind box values and a per-user open map. Update replaces every field from a newer copy, then
 * tells the user's treasure wrapper to rebuild its views for whichever quantities changed.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Logging;

using Assets.Core.Model.Gameplay.Common;

using Json;

namespace Assets.Core.Model.Gameplay.SectorScene.Treasure
{
    public class UserTreasureData : IUpdatable<UserTreasureData>
    {
        [JsonAttribute("i")]public long LastBoxId;
        [JsonAttribute("u")]public Resources UserBoxesQuantity;
        [JsonAttribute("f")]public Resources FriendsBoxesQuantity;
        [JsonAttribute("v")]public Resources BoxesValues;
        [JsonAttribute("p")]public Dictionary<long, int> BoxesByUsers;

        /// <summary>
        /// The box quantities are compared with the held ones before any field is replaced, so a
        /// changed quantity rebuilds its boxes and raises the change event.
        /// </summary>
        public void Update(UserEditGuard user, UserTreasureData other)
        {
            bool isUserBoxesUpdated = UpdatableUtils.Update(ref UserBoxesQuantity, other.UserBoxesQuantity);
            bool isFriendsBoxesUpdated = UpdatableUtils.Update(ref FriendsBoxesQuantity, other.FriendsBoxesQuantity);

            LastBoxId = other.LastBoxId;
            UserBoxesQuantity = other.UserBoxesQuantity;
            FriendsBoxesQuantity = other.FriendsBoxesQuantity;
            BoxesValues = other.BoxesValues;
            BoxesByUsers = other.BoxesByUsers;

            // These rebuilds run only after every field has been assigned from other.
            if (isUserBoxesUpdated)
            {
                user.Treasure.UpdateUserBoxes();
            }

            if (isFriendsBoxesUpdated)
            {
                user.Treasure.UpdateFriendsBoxes();
            }

            // A single change event is queued even when both quantities changed.
            if (isUserBoxesUpdated || isFriendsBoxesUpdated)
            {
                user.Treasure.OnChanged.Enqueue();
            }
        }

        /// <summary>
        /// Each field is folded in as hash * 397 ^ fieldHash, starting from 0, and a null reference
        /// adds 0. Dictionary does not override GetHashCode, so BoxesByUsers adds a value tied to
        /// its instance, not to its contents.
        /// </summary>
        public int CalcHash()
        {
            int hash = 0;

            hash = hash * 397 ^ LastBoxId.GetHashCode();
            hash = hash * 397 ^ (UserBoxesQuantity != null ? UserBoxesQuantity.GetHashCode() : 0);
            hash = hash * 397 ^ (FriendsBoxesQuantity != null ? FriendsBoxesQuantity.GetHashCode() : 0);
            hash = hash * 397 ^ (BoxesValues != null ? BoxesValues.GetHashCode() : 0);
            hash = hash * 397 ^ (BoxesByUsers != null ? BoxesByUsers.GetHashCode() : 0);

            return hash;
        }
    }
}
