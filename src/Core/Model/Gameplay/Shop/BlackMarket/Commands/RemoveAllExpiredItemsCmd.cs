/*
 * Removes expired black market items. PreEdit removes them locally and keeps the removed items in
 * _removeItems. Edit reconciles that list with the list of removed items in the Output, and Undo
 * adds back everything PreEdit removed.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class RemoveAllExpiredItemsCmd : UserEditCmd<RemoveAllExpiredItemsCmd.Output>
    {
        List<UserBmiData> _removeItems;

        public RemoveAllExpiredItemsCmd()
        {
            Init("BlackMarket.RemoveAllExpiredItems");
        }

        protected override void PreEdit(UserEditGuard user)
        {
            _removeItems = user.BlackMarket.RemoveAllExpiredItems();
        }

        protected override void Edit(UserEditGuard user, Output output)
        {
            // An item in the Output that was also removed locally is dropped from _removeItems,
            // and one removed only in the Output is removed from the market now. Matching uses
            // Equals, and RemoveAll drops every equal entry.
            var removedItem = output.RemovedItems;
            if (removedItem != null && removedItem.Count > 0)
            {
                for (int i = 0; i < removedItem.Count; i++)
                {
                    UserBmiData item = removedItem[i];

                    int removed = _removeItems.RemoveAll(it => it.Equals(item));
                    if (removed == 0)
                    {
                        user.BlackMarket.RemoveItem(item);
                    }
                }
            }

            // Whatever is still in _removeItems was removed locally but is not in the Output, so
            // it is added back.
            foreach (UserBmiData data in _removeItems)
            {
                user.BlackMarket.AddItem(data);
            }
        }

        protected override bool Undo(UserEditGuard user)
        {
            foreach (UserBmiData data in _removeItems)
            {
                user.BlackMarket.AddItem(data);
            }

            return false;
        }

        public class Output
        {
            [Json("z")]
            public List<UserBmiData> RemovedItems;
        }
    }
}
