/*
 * Gives read-only access to a user's session chest data, with defaults when the user has none yet,
 * and a ChestChanged event queue for listeners.
 */
using System;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;


namespace Assets.Core.Model.Gameplay.SessionChest
{
    public abstract class SessionChestWrapperReadOnly
    {
        protected UserGameData GameData;
        protected NotificationsWrapper Notifications;

        public UserEvent ChestChanged = new UserEvent("SessionChestWrapper.ChestChanged");

        protected SessionChestWrapperReadOnly(User user, NotificationsWrapper notifications)
        {
            GameData = user.GameData.MustBeUpdatable();
            Notifications = notifications;
        }

        /// <summary>
        /// Every getter checks this first. Without data they return new DateTime(), which is
        /// DateTime.MinValue and earlier than any real time, a null reward or a count of 0, instead
        /// of throwing.
        /// </summary>
        public bool HasData { get { return GameData.SessionChestData != null; } }

        public DateTime NextChestFinishTime
        {
            get { return HasData ? GameData.SessionChestData.NextChestFinishTime : new DateTime(); }
        }

        public DateTime LastCompletedChestTime
        {
            get { return HasData ? GameData.SessionChestData.LastCompletedChestTime : new DateTime(); }
        }

        public UserPrize AvailableChestReward
        {
            get { return HasData ? GameData.SessionChestData.AvailableChestReward : null; }
        }

        public int CompletedChestCount
        {
            get { return HasData ? GameData.SessionChestData.CompletedChestCount : 0; }
        }
    }
}
