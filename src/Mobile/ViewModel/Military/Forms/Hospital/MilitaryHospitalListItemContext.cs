/*
 * Hospital list item that prices a chosen quantity of troops. It shows a rounded gold-money cost
 * for paid items. For free items it shows the shop's healing price, the shortfall against the
 * user's resources and the healing time. Set calls the base setup and then gives the three
 * resource displays a number formatter.
 */
using System;

using System.Linq;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital;
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

namespace Assets.Mobile.ViewModel.Military.Forms.Hospital
{
    public class MilitaryHospitalListItemContext : Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital.HospitalListItemContext
    {
        #region Variables

        public readonly ResourcesContext ResourcesPriceInit = new ResourcesContext();
        public readonly StringProperty HealingTime = new StringProperty();
        #endregion //Variables

        public MilitaryHospitalListItemContext()
            : base()
        {
        }

        #region Methods
        public override void Set(UserReadGuard user, Params value)
        {
            base.Set(user, value);

            // Each resource display formats its numbers through FormatHelper.FormatNumber with
            // 1000 as the second argument.
            ResourcesPriceInit.Uranium.NumbersProcessing = n => FormatHelper.FormatNumber(n, 1000);
            ResourcesPriceInit.Titanite.NumbersProcessing = n => FormatHelper.FormatNumber(n, 1000);
            ResourcesPriceInit.Money.NumbersProcessing = n => FormatHelper.FormatNumber(n, 1000);
        }

        protected override void SetPriceValues(int quantity = 0)
        {
            // A quantity of 0, which includes the default argument, is priced as a single unit.
            quantity = quantity != 0 ? quantity : 1;
            double realPrice;

            if (Assets.Core.Model.AppModel.Settings.Features.BlackMarket.CeilingPriceRoundingEnabled)
            {
                // In ceiling mode each unit's discounted cost is rounded up before it is
                // multiplied. For example, with cost 7, discount 0.5 and quantity 3, ceil(3.5)=4
                // per unit gives 12. The real price is then derived back as 12/0.5=24 rather than
                // 21.
                _unitCostWithDiscount = Math.Ceiling(_unitInitialCost * _discount) * quantity;
                realPrice = _unitCostWithDiscount / _discount;
            }
            else
            {
                // Otherwise the whole order is discounted once with a floor of 1. With cost 7,
                // quantity 3 and discount 0.5, this gives 10.5, which rounds away from zero to 11,
                // and the real price is the undiscounted 21. A tiny product such as 0.15 becomes
                // 1.
                var missedValue = Math.Max(1, _unitInitialCost * quantity * _discount);
                _unitCostWithDiscount = Math.Round(missedValue, MidpointRounding.AwayFromZero);
                realPrice = _unitInitialCost * quantity;
            }

            TotalPrice.Set(Math.Round(_unitCostWithDiscount, MidpointRounding.AwayFromZero));
            RealPrice.Set(Math.Round(realPrice, MidpointRounding.AwayFromZero));

            if (!IsFree.Value)
            {
                ResourcesPriceInit.Set(Assets.Core.Model.Gameplay.Common.Resources.FromGoldMoney(Math.Round(_unitCostWithDiscount, MidpointRounding.AwayFromZero)), string.Empty);
                return;
            }

            // For free items, a troop set made from CurrentId and the quantity is priced by the
            // shop, and missedPrice is the user's raw resources taken off a clone of that price.
            var misplacedTroops = new Assets.Core.Model.Gameplay.Troops.Troops(CurrentId, quantity);

            // All reads of the user happen inside this using block, before the guard is disposed.
            using (var user = Assets.Core.Model.AppModel.ReadUserOrUseCurrent())
            {
                var price = user.Shop.GetHealingPrice(misplacedTroops, false);
                var missedPrice = price.Clone().Substract(user.Resources.Raw);
                ResourcesPriceInit.Set(price, string.Empty, missedPrice);

                HealingTime.Set(FormatHelper.GetDateTimeString(user.Troops.GetHealingTime(misplacedTroops), DateFormatModes.Short, false, false, false, false));
            }
        }
        #endregion //Methods
    }
}
