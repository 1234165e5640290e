/*
 * Adds setters to the read-only session chest view and creates the chest data on the first write.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Users;


namespace Assets.Core.Model.Gameplay.SessionChest
{
    public class SessionChestWrapper : SessionChestWrapperReadOnly
    {
        public SessionChestWrapper(User user, NotificationsWrapper notifications) : base(user, notifications)
        {
        }

        /// <summary>
        /// Creates an empty UserSessionChestData when none exists and queues ChestChanged. It
        /// returns whether it created the data.
        /// </summary>
        private bool TryInitialize()
        {
            if (GameData.SessionChestData == null)
            {
                GameData.SessionChestData = new UserSessionChestData();
                ChestChanged.Enqueue();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides the getter-only base property with new, so the setter is reached only through a
        /// SessionChestWrapper reference. ChestChanged is queued before the write, and twice when
        /// the data was just created.
        /// </summary>
        public new DateTime NextChestFinishTime
        {
            get { return base.NextChestFinishTime; }
            set
            {
                TryInitialize();
                ChestChanged.Enqueue();
                GameData.SessionChestData.NextChestFinishTime = value;
            }
        }

        public new UserPrize AvailableChestReward
        {
            get { return base.AvailableChestReward; }
            set
            {
                TryInitialize();
                ChestChanged.Enqueue();
                GameData.SessionChestData.AvailableChestReward = value;
            }
        }

        public new int CompletedChestCount
        {
            get { return base.CompletedChestCount; }
            set
            {
                // Unlike the other setters, this one queues ChestChanged only when the data was
                // just created.
                TryInitialize();
                GameData.SessionChestData.CompletedChestCount = value;
            }
        }
    }
}
