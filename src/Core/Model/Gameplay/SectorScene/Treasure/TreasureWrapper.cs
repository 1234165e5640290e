/*
 * Keeps the user's treasure boxes and their derived views in step with the stored treasure data,
 * and opens boxes locally. The constructor and the Update methods rebuild flat box lists and a
 * per-user open map from the quantities. TryOpenBox spends a box, pays its bonus and queues an
 * OpenedBoxInfo. PurgeOpenedBoxes takes the queued entries, UndoPugeOpenedBoxes reverses them and
 * ApplyOpenedBoxes replays them, each splitting user and friend boxes by AppModel.UserId.
 */
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.SectorScene.Treasure
{
    public class TreasureWrapper : TreasureWrapperReadOnly
    {
        public TreasureWrapper(User user) : base(user)
        {
            UpdateUserBoxes();
            UpdateFriendsBoxes();
            UpdateBoxesByUsers();
        }

        public void UpdateUserBoxes()
        {
            if (UserBoxesQuantity == null)
                return;

            UpdateBoxes(UserBoxesQuantity, UserBoxesInfo, UserBoxBySectorKey);
        }

        public void UpdateFriendsBoxes()
        {
            if (FriendsBoxesQuantity == null)
                return;

            UpdateBoxes(FriendsBoxesQuantity, FriendsBoxesInfo, FriendsBoxBySectorKey);
        }

        public void UpdateBoxesByUsers()
        {
            if (TreasureData == null || BoxesByUsers == null)
                return;

            // ToDictionary builds a new dictionary, so later increments to BoxesByUsers show in
            // BoxesByUsersInfo only after this runs again.
            BoxesByUsersInfo = BoxesByUsers.ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        private void UpdateBoxes(Resources boxesQuantity, List<int> resourcesInfo, Dictionary<string, Resources> boxBySectorKey)
        {
            resourcesInfo.Clear();
            boxBySectorKey.Clear();
            
            Resources totalBoxes = Resources.FromTUM(boxesQuantity.Titanite, boxesQuantity.Uranium, boxesQuantity.Money);
            // One entry per box: money boxes as 0, then uranium as 1, then titanite as 2. For
            // Money 2, Uranium 1, Titanite 1 the list becomes 0, 0, 1, 2, and amounts are cast to
            // int.
            resourcesInfo.AddRange(
                Enumerable.Repeat(0, (int)totalBoxes.Money)
                    .Concat(Enumerable.Repeat(1, (int)totalBoxes.Uranium)
                    .Concat(Enumerable.Repeat(2, (int)totalBoxes.Titanite))));

            totalBoxes.Money = totalBoxes.Uranium = totalBoxes.Titanite = 0;
        }

        public bool TryOpenBox(long userId, Resources box, out Resources bonusOpenedBox)
        {
            bonusOpenedBox = Resources.Empty;
            // Boxes of the signed-in user and of friends are counted in separate quantities, and
            // any other id is treated as a friend.
            bool isUserData = userId == AppModel.UserId;
            var boxesQuantity = isUserData ? UserBoxesQuantity : FriendsBoxesQuantity;            
            if (!HasData || !boxesQuantity.CanSubstract(box))
            {
                return false;
            }

            if (!isUserData)
            {
                OpenBoxByUser(userId);
            }
            bonusOpenedBox = GetBonusResources(box);

            GameData.StatsData.TreasuresCollected.Add(box);
            GameData.Account.Resources.Add(bonusOpenedBox);
            // The clone keeps the opened amounts, because the caller's box is zeroed two lines
            // later; undo and replay read the amounts back from this record.
            OpenedBoxes.Add(CreateOpenBoxInfo(userId, box.Clone()));
            boxesQuantity.Substract(box);
            box.Titanite = box.Money = box.Uranium = 0;

            OnChanged.Enqueue();
            return true;
        }

        private OpenedBoxInfo CreateOpenBoxInfo(long userId, Resources box)
        {
            // The pre-increment gives each record a fresh id and stores it back: with LastBoxId 5
            // the record gets 6, and the data now holds 6.
            return new OpenedBoxInfo
            {
                LastBoxId = ++TreasureData.LastBoxId,
                UserId = userId,
                Box = box
            };
        }

        public OpenedBoxInfo[] PurgeOpenedBoxes()
        {
            // Returns null rather than an empty array when nothing is queued, so callers must
            // check for it.
            if (OpenedBoxes.Count == 0)
                return null;

            var arr = OpenedBoxes.ToArray();
            OpenedBoxes.Clear();
            return arr;
        }

        /// <summary>
        /// Replays still-queued opens onto current quantities and skips any entry the quantity can
        /// no longer cover. Unlike TryOpenBox, it produces no stats, record or change event.
        /// </summary>
        public void ApplyOpenedBoxes()
        {
            if (!HasData)
                return;

            foreach (var openedBox in OpenedBoxes)
            {
                bool isUserData = openedBox.UserId == AppModel.UserId;
                var boxesQuantity = isUserData ? UserBoxesQuantity : FriendsBoxesQuantity;

                if (!boxesQuantity.CanSubstract(openedBox.Box))
                {
                    continue;
                }

                if (!isUserData)
                {
                    OpenBoxByUser(openedBox.UserId);
                }

                boxesQuantity.Substract(openedBox.Box);
                Resources bonusOpenedBox = GetBonusResources(openedBox.Box);
                GameData.Account.Resources.Add(bonusOpenedBox);
            }
        }

        /// <summary>
        /// Reverses a purged batch: each box goes back to its quantity, its bonus is taken from the
        /// account, and a friend's open count drops by one.
        /// </summary>
        public void UndoPugeOpenedBoxes(OpenedBoxInfo[] openedBoxes)
        {
            foreach (var openedBox in openedBoxes)
            {
                bool isUserData = openedBox.UserId == AppModel.UserId;
                var boxesQuantity = isUserData ? UserBoxesQuantity : FriendsBoxesQuantity;

                if (!isUserData)
                {
                    UndoOpenBoxByUser(openedBox.UserId);
                }

                boxesQuantity.Add(openedBox.Box);
                Resources bonusOpenedBox = GetBonusResources(openedBox.Box);
                GameData.Account.Resources.Substract(bonusOpenedBox);
            }
        }

        /// <summary>
        /// Only the first non-zero kind counts, checked in the order titanite, uranium, money. The
        /// bonus is that kind's single value from BoxesValues whatever the amount, so a box with
        /// Titanite 1 and Money 3 pays only the titanite value.
        /// </summary>
        private Resources GetBonusResources(Resources box)
        {
            if (BoxesValues == null)
                return Resources.Empty;

            if (box.Titanite > 0)
            {
                return new Resources(0, 0, 0, BoxesValues.Titanite, 0, 0, 0);
            }
            else if (box.Uranium > 0)
            {
                return new Resources(0, 0, BoxesValues.Uranium, 0, 0, 0, 0);
            }
            else if (box.Money > 0)
            {
                return new Resources(0, BoxesValues.Money, 0, 0, 0, 0, 0);
            }

            return Resources.Empty;
        }

        /// <summary>
        /// Counts opens per friend, creating the map or the entry with 1 on first use.
        /// </summary>
        private void OpenBoxByUser(long userId)
        {
            if (BoxesByUsers != null)
            {
                if(BoxesByUsers.ContainsKey(userId))
                {
                    BoxesByUsers[userId]++;
                }
                else
                {
                    BoxesByUsers[userId] = 1;
                }
            }
            else
            {
                BoxesByUsers = new Dictionary<long, int>();
                BoxesByUsers[userId] = 1;
            }
        }

        /// <summary>
        /// If the map is missing, this creates it and records a 0 count for the id instead of
        /// decrementing.
        /// </summary>
        private void UndoOpenBoxByUser(long userId)
        {
            if (BoxesByUsers != null)
            {
                BoxesByUsers[userId]--;
            }
            else
            {
                BoxesByUsers = new Dictionary<long, int>();
                BoxesByUsers[userId] = 0;
            }
        }
    }
}
