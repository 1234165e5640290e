/*
 * Read access to when the player's gift code block ends, read from the user's game data that the
 * constructor keeps.
 */
using System;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Gifts
{
    public abstract class GiftsWrapperReadOnly
    {
        protected readonly UserGameData GameData;

        protected GiftsWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        /// <summary>
        /// Null when gift codes are not blocked.
        /// </summary>
        public DateTime? BlockedTo
        {
            // Missing gift data reads the same as no block.
            get { return GameData.GiftData == null ? null : GameData.GiftData.BlockedTo; }
        }
    }
}
