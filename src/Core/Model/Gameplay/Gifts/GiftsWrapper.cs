/*
 * Writable view of when gift code blocking ends; setting it creates the gift data on first use.
 */
using System;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Gifts
{
    public class GiftsWrapper : GiftsWrapperReadOnly
    {
        public GiftsWrapper(User user)
            : base(user)
        {
        }

        public new DateTime? BlockedTo
        {
            get { return base.BlockedTo; }
            set
            {
                if (GameData.GiftData == null)
                    GameData.GiftData = new GiftUserData();
                // A null value is stored as it is, which clears any block.
                GameData.GiftData.BlockedTo = value;
            }
        }
    }
}
