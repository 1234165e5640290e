/*
 * Fills a sector skin row from its static type and the user's sector skin data, and keeps the type
 * so the buy and select buttons can send commands for it. Visibility comes from the status and the
 * expiry checked against server time. Locking comes from the user's level. Purchase and selection
 * come from the sector's skin data, which may be null.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
    /// <summary>
    /// Shop row for a sector skin: bought once with BuySectorSkinCmd, then chosen for the sector
    /// with SelectSectorSkinCmd.
    /// </summary>
    public class SectorSkinItemContext : SimpleContext, ISettableContext2<SectorSkinType>
    {
        public readonly IntProperty SkinTypeId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly ResourcesContext Price = new ResourcesContext();
        public readonly IntProperty DefenceBonus = new IntProperty();
        public readonly IntProperty RequiredLevel = new IntProperty();
        public readonly BoolProperty IsVisible = new BoolProperty();
        public readonly BoolProperty IsLocked = new BoolProperty();
        public readonly BoolProperty IsPurchased = new BoolProperty();
        public readonly BoolProperty IsSelected = new BoolProperty();

        /// <summary>
        /// Null until Set runs; both click handlers do nothing before then.
        /// </summary>
        private SectorSkinType _type;

        public void Set(UserReadGuard user, SectorSkinType type)
        {
            _type = type;
            SkinTypeId.Set(type.Id);
            Name.Set(type.Name);
            Price.Set(user, type.Price);
            // A skin without a defence bonus shows 0.
            DefenceBonus.Set(type.DefenceBonusPoints ?? 0);
            RequiredLevel.Set(type.RequiredLevel);

            // Hidden and disabled skins, and sales that are over, are not offered (the purchase
            // would be refused).
            IsVisible.Set(type.Status != (int)SectorSkinTypeStatuses.Invisible && type.Status != (int)SectorSkinTypeStatuses.ForceDisabled
                          && type.DateExpires >= AppModel.ServerTime.UtcNow);
            // Locked only while the user's level is below the requirement; at an equal level the
            // skin is open.
            IsLocked.Set(type.RequiredLevel > user.Experience.Level);

            var skinData = user.Sector.SkinData;
            // Either the skin data or its purchased id list being null shows the skin as not
            // bought.
            IsPurchased.Set(skinData != null && skinData.PurchasedSkinTypeIds != null && skinData.PurchasedSkinTypeIds.Contains(type.Id));
            // With no skin data, no skin shows as selected.
            IsSelected.Set(skinData != null && skinData.CurrentSkinTypeId == type.Id);
        }

        public void OnBuyClick()
        {
            if (_type != null)
                new BuySectorSkinCmd(_type).Execute();
        }

        public void OnSelectClick()
        {
            if (_type != null)
                new SelectSectorSkinCmd(_type.Id).Execute();
        }
    }
}
