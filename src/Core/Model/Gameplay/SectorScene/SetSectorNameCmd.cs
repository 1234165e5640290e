/*
 * Renames the sector, paid for by an owned rename item or by that item's shop price. Validate
 * checks the payment before the name. PreEdit takes the payment and shows a localized placeholder
 * as the name, and keeps the old name, the removed item and the price for Undo.
 */
using System;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Network.GameServer;
using Json;
using Assets.Core.Model.Common.Localization;
using Void = Assets.Core.Model.Network.GameServer.Void;



namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class SetSectorNameCmd : UserEditCmd<SetSectorNameCmd.Input, Void>
    {
        public class Input
        {
            [JsonAttribute("n")]
            public string Name;

            [JsonAttribute("b")]
            public bool BuyBlackMarketItem;
        }

        private string _oldName;
        private Resources _price;
        private UserBmiData _removedItem;

        public SetSectorNameCmd(string name, bool buyItem = false)
        {
            EventCategory = EventCategory.Profile;
            Init("SetSectorNameForItem", new Input() { Name = name, BuyBlackMarketItem = buyItem });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            var newName = input.Name;
            bool buyItem = input.BuyBlackMarketItem;

            if (!buyItem)
            {
                var activeItemsCount = user.BlackMarket.GetItemsCount((int)BlackMarketItemId.ItemRenameSector);
                if (activeItemsCount <= 0)
                    throw new ClientLogicException(ErrorCode.Sector_NoItemToRenameSector, "User dont have item to rename sector");
            }
            else
            {
                _price = user.Shop.GetBlackMarketItemPrice((int)BlackMarketItemId.ItemRenameSector);
                if (!user.Resources.IsEnough(_price))
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
            }

            // Name rules: not null or empty, at most 15 characters, and no '#' or '№'. A
            // 16-character name, for example, gets Sector_InvalidName. The payment is checked
            // first, so a user without the item or the funds gets that error even when the name is
            // also bad.
            if (string.IsNullOrEmpty(newName))
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");

            if (newName.Length > 15)
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");

            if (newName.Contains("#") || newName.Contains("№"))
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            if (!input.BuyBlackMarketItem)
            {
                _removedItem = user.BlackMarket.RemoveActiveItem((int)BlackMarketItemId.ItemRenameSector);
            }
            else
            {
                user.Resources.Substract(_price);
            }

            // The sector shows the placeholder text, not input.Name; this command never writes the
            // requested name. The notes get the placeholder together with the unchanged avatar.
            _oldName = user.Sector.Name;
			string updatingNickName = Localizer.Instance.Localize("userInfo-updatingNick");
			user.Sector.Name = updatingNickName;
			AppModel.UserNotes.Update(user.Id, updatingNickName, user.Sector.Avatar);
        }

        /// <summary>
        /// Returns the item or refunds the price, then restores the saved name in both the sector
        /// and the user notes. It always returns false.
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
            
            user.Sector.Name = _oldName;
            AppModel.UserNotes.Update(user.Id, _oldName, user.Sector.Avatar);
            return false;
        }
    }
}
