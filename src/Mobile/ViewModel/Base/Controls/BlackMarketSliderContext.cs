/*
 * Drives a slider for how many units to buy at the black market, with the maximum set by how many
 * the user's raw resources can pay for at a stored price. Both Set overloads store the price
 * before calling the base Set. This lets GetAvailableQuantity and SetAvailableQuantity use that
 * price when the base computes the range.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Common.Localization;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class BlackMarketSliderContext : SliderControlBaseContext
    {
        private Resources _price;

        public BlackMarketSliderContext()
        {
        }

        public void Set(UserReadGuard user, Resources price, SliderSelectableType sliderSelectableType)
        {
            _price = price;
            Set(user, sliderSelectableType);
        }

        public void Set(Resources price, SliderSelectableType sliderSelectableType)
        {
            _price = price;
            Set(sliderSelectableType);
        }

        protected override int GetAvailableQuantity(UserReadGuard user)
        {
            // Construction blocks go through a separate helper that also receives the user; every
            // other type only compares raw resources with the price.
            return SliderSelectableType != SliderSelectableType.ConstructionBlock ? UnitBuyingQuantityHelper.CaltulateAvalaibelQuantity(user.Resources.Raw, _price) : 
                UnitBuyingQuantityHelper.CaltulateAvalaibelConstructionBlocksQuantity(user, user.Resources.Raw, _price);
        }

        protected override void SetAvailableQuantity(UserReadGuard user)
        {
            // Without a price the min and max are left as they were.
            if (_price == null)
            {
                return;
            }

            var availableQuantity = GetAvailableQuantity(user);

            // When at most one unit is affordable the slider starts at 0; otherwise it starts at
            // 1. Example: 5 affordable gives 1 to 5, and 1 affordable gives 0 to 1.
            if (availableQuantity == 0 || availableQuantity == 1)
            {
                MinQuantity.Set(0);
                MinQuantityLabel.Set(0);
            }
            else
            {
                MinQuantity.Set(1);
                MinQuantityLabel.Set(1);
            }

            MaxQuantity.Set(availableQuantity);
        }
    }
}
