/*
 * Builds one row of the hospital list for a single troop type. Set takes a type-id and count pair
 * plus discount and percent data, fills titles and the battle stat, computes healing times, and
 * prices the row for a count of one. While enabled, the input field and the slider feed each
 * other. Typing moves the slider; a slider change rounds to an integer, writes it back to the
 * input, reprices the row, and reports the count and price through the callback from Params. Free
 * rows are priced by healing cost in resources and show a healing time, while paid rows show a
 * gold price. Buttons step the slider within its limits, and removal sends a command after a
 * confirmation alert.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Shop;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital
{
    /// <summary>
    /// Values sent to the parent on each selection change. Price is the discounted cost for the
    /// whole Count, as left by SetPriceValues, while InitialPrice is the base cost of one unit.
    /// </summary>
    public class HospitalTroopParams
    {
        public int Count;
        public double Price;
        public double InitialPrice;
        public bool Free;
    }

    public class HospitalListItemContext : SimpleContext, ISettableContext2<HospitalListItemContext.Params>
    {
        public class Params
        {
            /// <summary>
            /// Key is the troop type id and value is the number of troops in the row; the value is
            /// cast to int for MaxUnitQuantity.
            /// </summary>
            public KeyValuePair<int, long> Kvp;
            public bool IsFirstElement;
            public bool IsFree;
            /// <summary>
            /// A percentage; Set turns it into a price multiplier.
            /// </summary>
            public double Discount;
            public double AttackResurrectionPercent;
            public double DefResurrectionPercent;
            public Action<int, HospitalTroopParams> SelectedQuantityChanged;
            public double PurePower;
        }
        
        public readonly BoolProperty IsFirstElement = new BoolProperty();
        public readonly BoolProperty IsFree = new BoolProperty();
        public readonly BoolProperty IsStrategist = new BoolProperty();

        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly StringProperty FirstBlockTitle = new StringProperty();
        public readonly StringProperty UnitTitle = new StringProperty();
        public readonly StringProperty TotalPrice = new StringProperty();
        public readonly StringProperty RealPrice = new StringProperty();
        public readonly StringProperty Percent = new StringProperty();
        public readonly StringProperty BattleParameter = new StringProperty();

        public readonly IntProperty CurrentId = new IntProperty();
        public readonly IntProperty MaxUnitQuantity = new IntProperty();
        public readonly IntProperty MinUnitQuantity = new IntProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly IntProperty KindId = new IntProperty();
		public readonly IntProperty TroopCategoryId = new IntProperty();

        public readonly Property<SceneObjectType> UnitType = new Property<SceneObjectType>();

        public readonly ResourcesContext ResourcesPriceInit = new ResourcesContext();
        public readonly StringProperty HealingTime = new StringProperty();

        /// <summary>
        /// After SetPriceValues this holds the discounted price for the whole selected quantity,
        /// not for one unit.
        /// </summary>
        protected double _unitCostWithDiscount;
        protected double _unitInitialCost;
        /// <summary>
        /// A multiplier, not a percentage: 1 - Discount / 100, so a 20 percent discount gives 0.8.
        /// </summary>
        protected double _discount;
        private TimeSpan _unitHealingTime;
        /// <summary>
        /// Healing time for every troop in the row, computed once in Set from MaxUnitQuantity.
        /// </summary>
        private TimeSpan _troopsHealingTime;
        private Action<int, HospitalTroopParams> _selectedQuantityChanged;

        public TimeSpan UnitHealingTime
        {
            get { return _unitHealingTime; }
        }

        public TimeSpan TroopsHealingTimeMax
        {
            get { return _troopsHealingTime; }
        }

        public HospitalListItemContext()
        {
        }

        /// <summary>
        /// Unit cost is the gold part of the resurrection price for one troop of this type. If the
        /// static type is not found, the type-dependent properties keep their earlier values.
        /// </summary>
        public virtual void Set([NotNull] UserReadGuard user, [NotNull] Params value)
        {
            InputSelectorValue.Set(0);
            SliderSelectorValue.Set(0);

            _discount = 1 - value.Discount / 100;
            _unitHealingTime = user.Troops.GetHealingTime(new Troops(value.Kvp.Key, 1));
            _unitInitialCost = user.Shop.GetResurrectionPrice((TroopsTypeId) value.Kvp.Key).GoldMoney;

            var unitType = StaticData.GetObjectType(value.Kvp.Key);

            if (unitType != null)
            {
                UnitType.Set(unitType);

                UnitTitle.Set(TroopsHelper.GetTroopNameString(user, unitType));

                KindId.Set((int) unitType.TroopsInfo.KindId);

                IsStrategist.Set(unitType.TroopsInfo.SupportParameters != null);
				
				TroopCategoryId.Set((int) TroopsItemHelper.GetTroopType(unitType.Id));

                // Stats come from the mutant type when one is returned, otherwise from the base
                // type. Kinds other than the three listed leave BattleParameter unchanged.
                var mutant = TroopsHelper.GetMuntantForCurrent(unitType);

                switch (unitType.TroopsInfo.KindId)
                {
                    case TroopsKindId.Attacking:
                        BattleParameter.Set(user.Troops.GetAttackPower(mutant ?? unitType));
                        break;
                    case TroopsKindId.Defensive:
                        BattleParameter.Set(user.Troops.GetAverageDefenderPower(mutant ?? unitType));
                        break;
                    case TroopsKindId.Recon:
                        BattleParameter.Set(user.Troops.GetReconPower(mutant ?? unitType));
                        break;
                }
            }

            // Only the first row computes the header text; other rows keep whatever
            // FirstBlockTitle already held.
            if (value.IsFirstElement)
            {
                FirstBlockTitle.Set(GetFirstBlockTitleText(value.IsFree,value.AttackResurrectionPercent, value.DefResurrectionPercent));
            }

            IsFirstElement.Set(value.IsFirstElement);
            IsFree.Set(value.IsFree);

            MaxUnitQuantity.Set((int) value.Kvp.Value);
            
            // Reads MaxUnitQuantity, so this must stay after the line that sets it.
            _troopsHealingTime = user.Troops.GetHealingTime(new Troops(value.Kvp.Key, MaxUnitQuantity.Value));

            Percent.Set(value.Discount);
            CurrentId.Set(value.Kvp.Key);

            _selectedQuantityChanged = value.SelectedQuantityChanged;

            ResourcesPriceInit.Uranium.NumbersProcessing = n => FormatHelper.FormatNumber(n);
            ResourcesPriceInit.Titanite.NumbersProcessing = n => FormatHelper.FormatNumber(n);
            ResourcesPriceInit.Money.NumbersProcessing = n => FormatHelper.FormatNumber(n);


            // Zero is treated as one unit, so the row shows a price before any selection.
            SetPriceValues(0);
        }

        protected override void OnEnabled()
        {
            InputSelectorValue.OnChange += SelectionInputChanged;
            SliderSelectorValue.OnChange += ChangeSelectedValue;
        }

        protected override void OnDisabled()
        {
            // The reset happens before unsubscribing, so if OnChange fires on Set, it still
            // reaches SelectionInputChanged and the slider.
            InputSelectorValue.Set(0);

            InputSelectorValue.OnChange -= SelectionInputChanged;
            SliderSelectorValue.OnChange -= ChangeSelectedValue;
        }

        public void SelectionInputChanged()
        {
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        public void ChangeSelectedValue()
        {
            // The slider holds a double. Math.Round defaults to rounding midpoints to even, so 3.6
            // gives 4 and 2.5 gives 2.
            var roundValue = (int) Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(roundValue);

            // The price is computed first, so the callback receives the price of this count.
            SetPriceValues(roundValue);

            // No report is made when no callback was given or no unit type was found.
            if (_selectedQuantityChanged != null && UnitType.Value != null)
                _selectedQuantityChanged(UnitType.Value.Id, new HospitalTroopParams
                {
                    Count = roundValue,
                    Price = _unitCostWithDiscount,
                    Free = IsFree.Value,
                    InitialPrice = _unitInitialCost,
                });
        }

        private string GetFirstBlockTitleText(bool isFree, double attackPercent = 0, double defPercent = 0)
        {
            if (isFree)
            {
                // Free rows mention both percents when attack and defence differ by more than
                // Epsilon, and only the attack percent otherwise. Paid rows ignore the percents.
                return Math.Abs(attackPercent - defPercent) > Double.Epsilon
                    ? Localizer.Instance.Localize("forms-hospitalForm-freeRes-forDifferentAttackAndDef", attackPercent, defPercent)
                    : Localizer.Instance.Localize("forms-hospitalForm-freeResurrectionForFewPercents", attackPercent);
            }
            else
            {
                return Localizer.Instance.Localize("forms-hospitalForm-resurrectionWithDiscount");
            }
        }

        protected virtual void SetPriceValues(int quantity = 0)
        {
            // Zero, the value Set passes, is priced as one unit.
            quantity = quantity != 0 ? quantity : 1;

            double unitInitialCost;

            if (AppModel.Settings.Features.BlackMarket.CeilingPriceRoundingEnabled)
            {
                // Ceiling mode rounds the discounted unit price up before multiplying, then
                // rebuilds the base price by dividing back. Example: unit 10, multiplier 0.85,
                // quantity 2 gives ceil(8.5) = 9, times 2 = 18, with a real price of 18 / 0.85 ≈
                // 21.18, shown as 21.
                _unitCostWithDiscount = Math.Ceiling(_unitInitialCost * _discount) * quantity;
                unitInitialCost = _unitCostWithDiscount / _discount;

            }
            else
            {
                // Otherwise the total is rounded once. The same example gives 10 × 2 × 0.85 = 17,
                // with a real price of 20.
                _unitCostWithDiscount = Math.Round(_unitInitialCost * quantity * _discount, MidpointRounding.AwayFromZero);
                unitInitialCost = _unitInitialCost * quantity;
            }


            TotalPrice.Set(Math.Round(_unitCostWithDiscount, MidpointRounding.AwayFromZero));
            RealPrice.Set(Math.Round(unitInitialCost, MidpointRounding.AwayFromZero));

            if (!IsFree)
            {
                // Paid rows show only the discounted gold amount.
                ResourcesPriceInit.Set(Resources.FromGoldMoney(Math.Round(_unitCostWithDiscount, MidpointRounding.AwayFromZero)), string.Empty);
            }
            else
            {
                var troops = new Troops(CurrentId, quantity);

                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var fullHealingPrice = user.Shop.GetHealingPrice(troops, false);
                    // Subtracts the player's raw resources from a copy of the full healing price;
                    // the result is passed as the third argument beside the full price.
                    var finalHealingPrice = fullHealingPrice.Clone().Substract(user.Resources.Raw);

                    ResourcesPriceInit.Set(user.Shop.GetHealingPrice(troops, false), string.Empty, finalHealingPrice);

                    HealingTime.Set(
                        FormatHelper.GetDateTimeString(
                            user.Troops.GetHealingTime(troops),
                            DateFormatModes.Short));
                }
            }
        }

        public void SelectTroops(int value)
        {
            SliderSelectorValue.Set(value);
        }

        public void IncreaseValue()
        {
            // Stops at MaxUnitQuantity. Otherwise it moves the slider by one, which reprices the
            // row through ChangeSelectedValue while enabled.
            var value = Math.Round(SliderSelectorValue.Value);

            if (value >= MaxUnitQuantity.Value)
            {
                return;
            }

            SliderSelectorValue.Set(++value);
        }

        public void DecreaseValue()
        {
            var value = (int)Math.Round(SliderSelectorValue.Value);

            // Set never assigns MinUnitQuantity. Decreasing is also blocked when the row holds no
            // troops.
            if (value <= MinUnitQuantity.Value || MaxUnitQuantity.Value == 0)
            {
                return;
            }

            SliderSelectorValue.Set(--value);
        }

        public void OnOpenUnitInfo()
        {
            // Opens unit info as a non-buying source, for the row's current type.
            AppViewModel.Forms.Open(
                FormType.UnitInfoForm,
                new UnitInfoContext.State(UnitType.Value, UnitInfoContext.UnitSource.NonBuyingSource));
        }

        public void OnButtonRemoveUnit()
        {
            AppViewModel.Alerts.Open(
                PopupType.AlertPopup,
                new AlertPopupContextState
                {
                    Buttons = DialogResult.Yes | DialogResult.No,
                    IsCancellable = true,
                    Message = Localizer.Instance.Localize("forms-hospital-healingTab-itemRemoveAlertText"),
                    OnDialogResult = result =>
                    {
                        if (result == DialogResult.Yes)
                        {
                            // Only Yes sends the command, and it covers only this row's troop
                            // type; No or cancelling does nothing.
                            var troopsIds = new List<int> {CurrentId.Value};
                            new RemoveHealingCmd(troopsIds).Execute();
                        }
                    }
                });
        }
    }
}
