namespace Assets.Mobile.ViewModel.Base.Forms.UnitInfo
{
    using System;
    using Assets.Core.Model;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common;
    using Assets.Core.Model.Gameplay.Common.SceneObjects;
    using Assets.Core.Model.Gameplay.Shop.Commands;
    using Assets.Core.Model.Gameplay.Static;
    using Assets.Mobile.ViewModel.Base.Helpers;

    /// <summary>
    /// Buy panel of a troop type in the black market: the troops come at once for gold, at the
    /// instant price, and count toward the daily black market purchase limit.
    /// </summary>
    public class UnitInfoBlackMarketContext : UnitInfoBaseContext
    {
        protected override void Refresh(UserReadGuard user)
        {
            if (CurrentUnitType == null || !CurrentUnitType.IsTroop)
                return;

            CurrentUnitCost = user.Shop.GetInstantTroopsPrice(CurrentUnitType, 1) ?? new Resources();
            FullCost = CurrentUnitCost.Clone();

            CheckAvailableQuantity(user);

            if (MaxUnitQuantity.Value != 0)
                SliderSelectorValue.Set(1d);
            else
                ResetUnitCostParameters(user);

            SetRequiredResources(user);
        }

        /// <summary>
        /// As many as the gold pays for, and no more than the purchases left today.
        /// </summary>
        public override void CheckAvailableQuantity(UserReadGuard user)
        {
            if (CurrentUnitType == null)
                return;

            var purchasesLeft = Math.Max(0, StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit - user.BlackMarket.TroopsPurchasesCount);
            var maxCount = purchasesLeft == 0 ? 0 : UnitBuyingQuantityHelper.CaltulateAvalaibelQuantity(user.Resources.Raw, CurrentUnitCost);
            MinUnitQuantity.Set(maxCount <= 1 ? 0 : 1);
            MinUnitQuantityLabel.Set(maxCount <= 1 ? 0 : 1);
            MaxUnitQuantity.Set(maxCount);
        }

        protected override void ChangeSelectedValue()
        {
            var count = (int)Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(count);
            if (count == 0)
                return;

            using (var user = AppModel.ReadUserOrUseCurrent())
                SetRequiredResources(user);
        }

        protected override void IncreaseValue()
        {
            var count = Math.Round(SliderSelectorValue.Value);
            if (count < MaxUnitQuantity.Value)
                SliderSelectorValue.Set(count + 1);
        }

        protected override void DecreaseValue()
        {
            var count = Math.Round(SliderSelectorValue.Value);
            if (count > MinUnitQuantity.Value && MaxUnitQuantity.Value > 1)
                SliderSelectorValue.Set(count - 1);
        }

        protected override void BuyUnits()
        {
            var count = InputSelectorValue.Value;
            if (CurrentUnitType == null || count <= 0)
                return;

            var price = Resources.Scale(CurrentUnitCost, count);
            // When gold is short, the missing-resources popup takes over and nothing is bought.
            if (MiniBankHelper.TryOpenMissingResourcesPopup(price))
                return;

            var so = SceneObjectFactory.MakeBuyingTroops(CurrentUnitType, count);
            if (so != null)
                new BuyTroopsCmd(so, true).IfStarting(cmd => MarkAsDirty()).Execute();
        }

        private void SetRequiredResources(UserReadGuard user)
        {
            // A count of 0 or less is priced as one unit, so the panel still shows a unit's cost.
            var required = Resources.Scale(FullCost, InputSelectorValue.Value <= 0 ? 1 : InputSelectorValue.Value);
            RequiredResources.Set(required, string.Empty, required.Clone().Substract(user.Resources.Raw));
        }
    }
}
