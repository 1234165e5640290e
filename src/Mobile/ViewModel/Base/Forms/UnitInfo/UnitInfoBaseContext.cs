namespace Assets.Mobile.ViewModel.Base.Forms.UnitInfo
{
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Mobile.ViewModel.Base.Controls;

    /// <summary>
    /// Buy panel for one unit type: a quantity slider mirrored by an input box, the affordable
    /// range, the unit cost and the resources the chosen quantity needs. The sellers decide the
    /// range, the steps and the purchase.
    /// </summary>
    public abstract class UnitInfoBaseContext : RefreshableContext
    {
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly IntProperty MinUnitQuantity = new IntProperty();
        public readonly IntProperty MinUnitQuantityLabel = new IntProperty();
        public readonly IntProperty MaxUnitQuantity = new IntProperty();
        public readonly ResourcesContext RequiredResources = new ResourcesContext();

        public SceneObjectType CurrentUnitType { get; protected set; }

        protected Resources CurrentUnitCost = new Resources();
        protected Resources FullCost = new Resources();

        protected UnitInfoBaseContext()
        {
            SliderSelectorValue.OnChange += ChangeSelectedValue;
        }

        public virtual void Set(SceneObjectType type)
        {
            CurrentUnitType = type;
            MarkAsDirty();
        }

        public abstract void CheckAvailableQuantity(UserReadGuard user);

        /// <summary>
        /// Follows the slider: the input box and what depends on the quantity.
        /// </summary>
        protected abstract void ChangeSelectedValue();

        protected abstract void IncreaseValue();

        protected abstract void DecreaseValue();

        protected abstract void BuyUnits();

        /// <summary>
        /// Nothing affordable: the quantity goes back to 0 and no resources are asked for.
        /// </summary>
        protected void ResetUnitCostParameters(UserReadGuard user)
        {
            SliderSelectorValue.Set(0d);
            InputSelectorValue.Set(0);
            RequiredResources.Set(user, new Resources());
        }

        public void IncreaseSelectedQuantity()
        {
            IncreaseValue();
        }

        public void DecreaseSelectedQuantity()
        {
            DecreaseValue();
        }

        public void OnBuy()
        {
            BuyUnits();
        }
    }
}
