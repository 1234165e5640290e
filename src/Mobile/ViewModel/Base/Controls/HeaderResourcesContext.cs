/*
 * Feeds the resources header. Each Refresh copies the user's raw resources, skill points and extra
 * building and upgrade items into the nested ResourcesContext, formats per-hour production for
 * three resources and computes how full each storage is. Subscribe ties the context to the user's
 * normalization events. IsExtended toggles an expanded view and is collapsed on each enable, and
 * OnBank opens the bank form.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using ButtonColor = Assets.Core.ViewModel.Common.Navigation.ButtonColor;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Model;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class HeaderResourcesContext : RefreshableContext
    {
        public readonly ResourcesContext Resources = new ResourcesContext();
        public readonly DoubleProperty SteelFilled = new DoubleProperty();
        public readonly DoubleProperty GoldFilled = new DoubleProperty();
        public readonly DoubleProperty MeatFilled = new DoubleProperty();
        public readonly BoolProperty IsExtended = new BoolProperty();
        public readonly StringProperty UraniumProduction = new StringProperty();
        public readonly StringProperty TitaniteProduction = new StringProperty();
        public readonly StringProperty MoneyProduction = new StringProperty();
        /// <summary>
        /// Public switch set from outside; when false the production strings are bare formatted
        /// numbers with no sign template.
        /// </summary>
        public bool UseProductionLocalization;

        protected override void OnEnabled()
        {
            IsExtended.Set(false);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var resources = user.Resources.Raw;
            var resMax = user.Resources.ResourcesLimit;
            var resHour = user.Resources.ResourcesPerHour;
            // Extra item counts: invitation construction blocks plus three black-market pack
            // types.
            var additionResources = new AdditionalResources(user.Invitation.ConstructionBlocks,
                user.BlackMarket.GetPackItemsCount(BlackMarketPackType.UpgradeBuilding),
                user.BlackMarket.GetPackItemsCount(BlackMarketPackType.UpgradeTechnology1),
                user.BlackMarket.GetPackItemsCount(BlackMarketPackType.UpgradeTechnology2));
            // Per-hour rates are shown only through the production strings below.
            Resources.Set(user, resources,
                skillPoints: user.Skills.Points, additionalResources: additionResources);

            UraniumProduction.Set(GetProductionString(resHour.Uranium));
            TitaniteProduction.Set(GetProductionString(resHour.Titanite));
            MoneyProduction.Set(GetProductionString(resHour.Money));
            
            // Each fill is current amount over limit, e.g. 500 Titanite against a 2000 limit gives
            // 0.25; SteelFilled, GoldFilled and MeatFilled track Titanite, Uranium and Money in
            // that order.
            SteelFilled.Set(resources.Titanite / resMax.Titanite);
            GoldFilled.Set(resources.Uranium / resMax.Uranium);
			MeatFilled.Set(resources.Money / resMax.Money);
        }

        private string GetProductionString(double value)
        {
            // Math.Round rounds half to even, so 2.5 shows as 2 and 3.5 as 4.
            var formatedValue = FormatHelper.FormatNumber(System.Math.Round(value), 1000);
            if (UseProductionLocalization)
            {
                // The template follows the unrounded value: 0.3 shows a rounded 0 with the
                // positive template, while exactly 0 uses the negative one.
                var template = value > 0
                    ? "controls-resourcesHeader-positiveProductionValue"
                    : "controls-resourcesHeader-negativeProductionValue";
                return Localizer.Instance.Localize(template, formatedValue);
            }
            return formatedValue;
        }

        public void OnExtend()
        {
            // Flips the expanded view; OnEnabled resets it to collapsed.
            IsExtended.Set(!IsExtended);
        }

        public void OnBank()
        {
            AppViewModel.Forms.Open(FormType.BankForm);
        }
    }
}
