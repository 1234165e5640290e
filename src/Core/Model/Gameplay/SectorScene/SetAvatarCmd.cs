/*
 * Changes the sector's avatar, paid for either by using up an owned set-avatar black market item
 * or by paying that item's shop price. Validate checks the avatar id and the item or the funds,
 * and stores the price. PreEdit applies the change at once and keeps the old avatar, the removed
 * item and the price so Undo can put everything back. Edit and the full-refresh path only notify
 * or bring the user notes back in line.
 */
using System;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Utils;

using Json;
using Void = Assets.Core.Model.Network.GameServer.Void;



namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class SetAvatarCmd : UserEditCmd<SetAvatarCmd.Input, Void>
    {
        public class Input
        {
            [JsonAttribute("a")]
            public string AvatarId;

            [JsonAttribute("b")]
            public bool BuyBlackMarketItem;
        }

        private string _prevAvatar;
        private Resources _price;
        private UserBmiData _removedItem;

        public SetAvatarCmd(string avatar, bool buyItem = false)
        {
            EventCategory = EventCategory.Profile;
            Init("SetAvatar", new Input() { AvatarId = avatar, BuyBlackMarketItem = buyItem });
        }

        /// <summary>
        /// The id must parse as an int and match the Index of some avatar info. With an empty list
        /// TrueForAll returns true, so every id is rejected.
        /// </summary>
        protected override void Validate(UserReadGuard user, Input input)
        {
            int avatarId;
            if (!int.TryParse(input.AvatarId, out avatarId))
            {
                throw new ClientLogicException(ErrorCode.Sector_InvalidAvatarId, "Invalid avatar");
            }

            var avataInfos = StaticData.Current.AvatarInfosData;
            if (avataInfos == null)
            {
                throw new ClientLogicException("Avatars static data is empty!");
            }

            bool isValid = !avataInfos.TrueForAll(x => x.Index != avatarId);
            if (!isValid)
            {
                throw new ClientLogicException(ErrorCode.Sector_InvalidAvatarId, "Invalid avatar");
            }

            if (!input.BuyBlackMarketItem)
            {

                var blackMarketItemsCount = user.BlackMarket.GetItemsCount((int)BlackMarketItemId.ItemSetAvatar);
                if (blackMarketItemsCount == 0)
                    throw new ClientLogicException(ErrorCode.Sector_NoItemToRenameSector, "User dont have item to rename sector");
            }
            else
            {

                // _price is set only here, so for a purchase PreEdit and Undo rely on Validate
                // having run on this same instance.
                _price = user.Shop.GetBlackMarketItemPrice((int)BlackMarketItemId.ItemSetAvatar);
                if (!user.Resources.IsEnough(_price))
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
            }

        }
        protected override void PreEdit(UserEditGuard user, Input input)
        {
            // The old avatar is read before anything changes so that Undo can restore it. The user
            // notes then get the current sector name with the new avatar.
            _prevAvatar = user.Sector.Avatar;
            if (!input.BuyBlackMarketItem)
            {
                _removedItem = user.BlackMarket.RemoveActiveItem((int)BlackMarketItemId.ItemSetAvatar);
            }
            else
            {
                user.Resources.Substract(_price);
            }
            
            user.Sector.Avatar = input.AvatarId;
            UpdateNote(user, input.AvatarId);
            user.Sector.OnUserInfoChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Void output)
        {
            user.Notifications.AvatarChanged();
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Void output)
        {
            UpdateNote(user, input.AvatarId);
        }

        /// <summary>
        /// Reverses PreEdit: it returns the removed item or refunds the price, restores the old
        /// avatar and the notes, and queues OnUserInfoChanged again. It always returns false.
        /// </summary>
        protected override bool Undo(UserEditGuard user, Input input)
        {
            if (!input.BuyBlackMarketItem)
            {
                user.BlackMarket.AddItem(_removedItem);
            }
            else
            {
                user.Resources.Add(_price);
            }
            
            user.Sector.Avatar = _prevAvatar;
            UpdateNote(user, _prevAvatar);
            user.Sector.OnUserInfoChanged.Enqueue();
            return false;
        }

        private static void UpdateNote(UserReadGuard user, string avatar)
        {
			AppModel.UserNotes.Update(user.Id, user.Sector.Name, avatar);
        }
    }
}
