/*
 * Deals out treasure boxes per slot from pools of resource type ids, separately for the user's own
 * boxes and for friends' boxes. On the first request for a slot and owner, a random pool entry is
 * drawn and removed, then cached by key, so later requests return the same box. Friends' draws are
 * capped at three per friend through a per-friend counter. The quantity properties read the game
 * data's treasure record and give null when it is absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Json;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.SectorScene.Treasure
{
    public class OpenedBoxInfo
    {
        [JsonAttribute("i")] public long? LastBoxId;
        [JsonAttribute("u")] public long UserId;
        [JsonAttribute("b")] public Resources Box;
    }

    public abstract class TreasureWrapperReadOnly
    {
        /// <summary>
        /// This is the per-friend limit that GetAvailabaleBoxes subtracts from.
        /// </summary>
        protected const int MaxBoxesPerFriend = 3;

        public UserEvent OnChanged = new UserEvent("TreasureWrapper.TreasureChanged");

        /// <summary>
        /// One builder is shared by every instance, and GenerateKey clears it before building each
        /// key.
        /// </summary>
        protected static readonly StringBuilder KeyBuilder = new StringBuilder();
        protected static readonly Random Random = new Random();

        protected UserGameData GameData;

        /// <summary>
        /// Pools of ResourceTypeId values stored as ints. They start empty, and each draw removes
        /// its entry.
        /// </summary>
        protected List<int> UserBoxesInfo;
        protected List<int> FriendsBoxesInfo;

        /// <summary>
        /// Slot/owner key to drawn box, so the same slot keeps returning the same box.
        /// </summary>
        protected Dictionary<string, Resources> UserBoxBySectorKey;
        protected Dictionary<string, Resources> FriendsBoxBySectorKey;
        /// <summary>
        /// Counts the friend boxes drawn per user id by this instance. It is separate from
        /// BoxesByUsers, which reads and writes the treasure record.
        /// </summary>
        protected Dictionary<long, int> BoxesByUsersInfo;

        protected List<OpenedBoxInfo> OpenedBoxes;

        protected long UserId;

        protected TreasureWrapperReadOnly(User user)
        {
            OpenedBoxes = new List<OpenedBoxInfo>();
            GameData = user.GameData.MustBeUpdatable();
            UserId = user.Id;
            UserBoxesInfo = new List<int>();
            UserBoxBySectorKey = new Dictionary<string, Resources>();
            FriendsBoxesInfo = new List<int>();
            FriendsBoxBySectorKey = new Dictionary<string, Resources>();
            BoxesByUsersInfo = new Dictionary<long, int>();
        }

        protected UserTreasureData TreasureData
        {
            get { return GameData.TreasureData; }
        }

        public bool HasData
        {
            get { return TreasureData != null; }
        }

        public Resources UserBoxesQuantity
        {
            // Gives null rather than Resources.Empty when there is no treasure record.
            get { return !HasData ? null : TreasureData.UserBoxesQuantity; }
        }

        public Resources FriendsBoxesQuantity
        {
            get { return !HasData ? null : TreasureData.FriendsBoxesQuantity; }
        }

        public Resources BoxesValues
        {
            get { return !HasData ? null : TreasureData.BoxesValues; }
        }

        public Dictionary<long, int> BoxesByUsers
        {
            get { return TreasureData.BoxesByUsers; }
            set { TreasureData.BoxesByUsers = value; }
        }

        /// <summary>
        /// The user's own id goes to the uncapped GetBox and any other id goes to the capped friend
        /// path. Both paths return null when their pool is empty.
        /// </summary>
        public Resources GetBoxesForSlotId(long userId, int slotId)
        {
            if (!HasData) return Resources.Empty;
            return userId == UserId
                ? GetBox(slotId, userId, UserBoxesInfo, UserBoxBySectorKey)
                : GetBoxFriends(slotId, userId, FriendsBoxesInfo, FriendsBoxBySectorKey);
        }

        private Resources GetBoxFriends(int slotId, long userId, List<int> boxes,
            Dictionary<string, Resources> boxSectorKey)
        {
            string key = GenerateKey(slotId, userId);
            // The cache is checked before the cap, so boxes a friend already has are still
            // returned after the cap is reached.
            if (boxSectorKey.ContainsKey(key))
            {
                return boxSectorKey[key];
            }
            // A friend with 3 boxes drawn gets 3 - 3 = 0 and receives Resources.Empty.
            if (GetAvailabaleBoxes(userId) <= 0) return Resources.Empty;
            Resources resultBox = null;
            if (boxes.Count > 0)
            {
                // Next excludes its upper bound, so the index is always a valid pool position.
                int boxIndex = Random.Next(0, boxes.Count);
                int boxValue = boxes[boxIndex];
                resultBox = CreateBox((ResourceTypeId) boxValue);
                boxes.RemoveFastAt(boxIndex);
                boxSectorKey.Add(key, resultBox);

                // The counter grows only when a box is actually drawn, not on cache hits or an
                // empty pool.
                if (!BoxesByUsersInfo.ContainsKey(userId))
                {
                    BoxesByUsersInfo.Add(userId, 1);
                }
                else
                {
                    BoxesByUsersInfo[userId] += 1;
                }
            }
            return resultBox;
        }

        private Resources GetBox(int slotId, long userId, List<int> boxes, Dictionary<string, Resources> boxSectorKey)
        {
            string key = GenerateKey(slotId, userId);
            if (boxSectorKey.ContainsKey(key))
            {
                return boxSectorKey[key];
            }
            Resources resultBox = null;
            if (boxes.Count > 0)
            {
                int boxIndex = Random.Next(0, boxes.Count);
                int boxValue = boxes[boxIndex];
                resultBox = CreateBox((ResourceTypeId) boxValue);
                boxes.RemoveFastAt(boxIndex);
                boxSectorKey.Add(key, resultBox);
            }
            return resultBox;
        }

        /// <summary>
        /// Decimal slot and user ids are joined with no separator, so slot 1 and user 23 give
        /// "123".
        /// </summary>
        private string GenerateKey(int slotId, long userId)
        {
            KeyBuilder.Length = 0;
            return KeyBuilder.Append(slotId.ToString(CultureInfo.InvariantCulture))
                .Append(userId.ToString(CultureInfo.InvariantCulture))
                .ToString();
        }

        private int GetAvailabaleBoxes(long userId)
        {
            // This branch returns 3, which equals the cap. The constructor always sets the
            // dictionary, so the branch is not reached in normal use.
            if (BoxesByUsersInfo == null)
                return 3;
            var boxAlready = BoxesByUsersInfo.ContainsKey(userId) ? BoxesByUsersInfo[userId] : 0;
            // With 1 box already drawn, 3 - 1 leaves 2 available.
            return MaxBoxesPerFriend - boxAlready;
        }

        private Resources CreateBox(ResourceTypeId typeId)
        {
            Resources resources = new Resources();
            // Money, Uranium and Titanite each set one unit. Any other id returns a Resources on
            // which this switch sets nothing.
            switch (typeId)
            {
                case ResourceTypeId.Money:
                    resources.Money = 1;
                    break;
                case ResourceTypeId.Uranium:
                    resources.Uranium = 1;
                    break;
                case ResourceTypeId.Titanite:
                    resources.Titanite = 1;
                    break;
                default:
                    break;
            }
            return resources;
        }
    }
}
