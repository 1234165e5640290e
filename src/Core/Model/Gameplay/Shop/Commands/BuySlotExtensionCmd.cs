/*
 * Buys the next pack of sector slots. The price is fixed at construction from the number of packs
 * already bought. Friend extensions skip both the resource check and the charge. PreEdit applies
 * the purchase locally, and Undo takes it back.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuySlotExtensionCmd : UserEditCmd<SectorSlotExtension, Resources>
    {
        private readonly SlotExtensionPrice _price;

        public BuySlotExtensionCmd(SectorSlotExtension slotExtension)
        {
            using (var userGuard = AppModel.ReadUser())
            {
                // The bought count indexes the price list: with 2 packs bought, the price at index
                // 2 is used.
                _price = StaticData.Current.SlotExtensionPrices[userGuard.Sector.TotalBoughtExtensionPacks];
            }

            EventCategory = EventCategory.Shop;

            Init("BuySlotExtension", slotExtension);
        }

        protected override void Validate(UserReadGuard user, SectorSlotExtension input)
        {
            if(!input.IsForFriends && !user.Resources.IsEnough(_price.Resources))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "not enought money");
            }
        }

        protected override void PreEdit(UserEditGuard user, SectorSlotExtension input)
        {
            if (!input.IsForFriends)
            {
                user.Resources.Substract(_price.Resources);
            }
            // The counter rises for friend extensions too, so they also move later purchases to
            // the next price.
            user.Sector.TotalBoughtExtensionPacks++;
            user.Sector.AddSlots(input.SlotIds);
            user.Sector.OnSectorSlotsAdded.Enqueue(input);
        }

        /// <summary>
        /// Refunds the price captured in the constructor and removes the slots; the slots-added
        /// event is not reversed.
        /// </summary>
        protected override bool Undo(UserEditGuard user, SectorSlotExtension input)
        {
            if (!input.IsForFriends)
            {
                user.Resources.Add(_price.Resources);                
            }
            user.Sector.TotalBoughtExtensionPacks--;
            user.Sector.RemoveSlots(input.SlotIds);
            return false;
        }       
    }
}
