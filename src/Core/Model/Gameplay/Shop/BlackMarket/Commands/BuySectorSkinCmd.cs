/*
 * Buys a sector skin. Validate checks the skin id against static data and rejects it if it is
 * already owned, off sale, above the user's level or unaffordable. PreEdit records the id as
 * purchased, charges the price and queues the skin change event, and Undo reverses those three
 * steps. Edit and the full-refresh path only raise the activation notification. The id checked and
 * stored is the int input, which Init sets from type.Id. The price charged and refunded is read
 * from the type object given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuySectorSkinCmd : UserEditCmd<int, Void>
    {
        readonly SectorScene.SectorSkinType _type;

        public BuySectorSkinCmd(SectorScene.SectorSkinType type)
        {
            _type = type;
            EventCategory = EventCategory.Shop;
            // type.Id becomes the int input that Validate, PreEdit and Undo receive.
            Init("BuyCitySkin", type.Id);
        }

        protected override void Validate(UserReadGuard user, int input)
        {
            var skin = Assets.Core.Model.Gameplay.Static.StaticData.Current.SectorSkinTypes.SingleOrDefault(st => st.Id == input);
            if (skin == null)
                throw new ClientLogicException(ErrorCode.CitySkin_NotFound, "Скин сектора не найден.");

            // A user who never bought a skin may have null SkinData or a null list, and both count
            // as not purchased. Count != 0 rejects an id that is present at least once.
            if (user.Sector.SkinData != null && user.Sector.SkinData.PurchasedSkinTypeIds != null
                    && user.Sector.SkinData.PurchasedSkinTypeIds.Count(skinTypeId => skinTypeId == input) != 0)
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Ты уже купил этот скин.");

            // A skin is off sale if it is force-disabled, if it is invisible, or if its expiry
            // date is before the server clock's current UTC time.
            if (skin.Status == (int)SectorScene.SectorSkinTypeStatuses.ForceDisabled
                || skin.Status == (int)SectorScene.SectorSkinTypeStatuses.Invisible
                || skin.DateExpires < AppModel.ServerTime.UtcNow)
                throw new ClientLogicException(ErrorCode.CitySkin_Expired, "Акция закончилась и этот скин больше не продается.");

            if (skin.RequiredLevel > user.Experience.Level)
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased,
                    $"Для покупки этого скина необходимо достигнуть {skin.RequiredLevel} уровня.");

            if (!user.Resources.IsEnough(skin.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy skin");
        }

        protected override void PreEdit(UserEditGuard user, int typeId)
        {
            // The skin data is created here, with an empty list, so that the Add below has a
            // target. Undo relies on it existing.
            if (user.Sector.SkinData == null)
                user.Sector.SkinData = new SectorScene.UserCitySkinData {PurchasedSkinTypeIds = new List<int>()};

            user.Sector.SkinData.PurchasedSkinTypeIds.Add(typeId);
            user.Resources.Substract(_type.Price);

            // Queues the change event so that listeners see the new ownership. Undo queues it
            // again after reverting.
            user.Sector.OnSkinChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, int input, Void output)
        {
            Notify(user);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, int input, Void output)
        {
            Notify(user);
        }

        protected override bool Undo(UserEditGuard user, int typeId)
        {
            // List.Remove drops only the first matching id, which is the one PreEdit appended if
            // the id was not already present.
            user.Sector.SkinData.PurchasedSkinTypeIds.Remove(typeId);

            user.Resources.Add(_type.Price);

            user.Sector.OnSkinChanged.Enqueue();

            return false;
        }

        void Notify(UserEditGuard user)
        {
            user.Notifications.BlackMarketSkinActivated(_type);
        }
    }
}
