/*
 * Selects the current sector skin, and -1 clears it. Validate skips its checks for -1. Otherwise
 * it requires the id to exist in static data and in the purchased list. PreEdit saves the old id
 * in _sectorSkinType before setting the new one, and Undo restores the saved id. No Edit override
 * is given.
 */
using System.Linq;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class SelectSectorSkinCmd : UserEditCmd<int, Void>
    {
        int _sectorSkinType;

        public SelectSectorSkinCmd(int skinTypeId)
        {
            EventCategory = EventCategory.Shop;
            Init("SelectCitySkin", skinTypeId);
        }

        protected override void Validate(UserReadGuard user, int skinTypeId)
        {
            if (skinTypeId == -1)
                return;

            var skin = Assets.Core.Model.Gameplay.Static.StaticData.Current.SectorSkinTypes.SingleOrDefault(st => st.Id == skinTypeId);
            if (skin == null)
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Скин сектора не найден.");

            // This assumes PurchasedSkinTypeIds is not null whenever SkinData exists.
            if (user.Sector.SkinData == null || !user.Sector.SkinData.PurchasedSkinTypeIds.Contains(skinTypeId))
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Ты не купил этот скин.");
        }

        protected override void PreEdit(UserEditGuard user, int skinTypeId)
        {
            // Without skin data there is no skin to clear.
            if (user.Sector.SkinData == null)
                return;

            _sectorSkinType = user.Sector.SkinData.CurrentSkinTypeId;
            // Any negative id is stored as -1.
            user.Sector.SkinData.CurrentSkinTypeId = skinTypeId >= 0 ? skinTypeId : -1;

            user.Sector.OnSkinChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, int input)
        {
            // With no skin data, PreEdit changed nothing, so there is nothing to restore.
            if (user.Sector.SkinData == null)
                return false;
            user.Sector.SkinData.CurrentSkinTypeId = _sectorSkinType;

            user.Sector.OnSkinChanged.Enqueue();

            return false;
        }
    }
}
