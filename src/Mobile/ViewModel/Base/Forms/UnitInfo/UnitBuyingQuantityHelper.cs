namespace Assets.Mobile.ViewModel.Base.Forms.UnitInfo
{
    using System;
    using System.Linq;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common;

    /// <summary>
    /// How many units (or shop items) the player can pay for.
    /// </summary>
    public static class UnitBuyingQuantityHelper
    {
        private static readonly ResourceTypeId[] PriceTypes =
        {
            ResourceTypeId.Money,
            ResourceTypeId.Uranium,
            ResourceTypeId.Titanite,
            ResourceTypeId.GoldMoney,
            ResourceTypeId.Biochips,
            ResourceTypeId.BlackCrystals,
            ResourceTypeId.ConstructionItems
        };

        /// <summary>
        /// The whole number of prices the resources cover, limited by the scarcest resource: 1000
        /// money and 300 uranium against a price of 200 money and 100 uranium give 3. A missing or
        /// empty price gives 0.
        /// </summary>
        public static int CaltulateAvalaibelQuantity(Resources resources, Resources price)
        {
            if (resources == null || price == null)
            {
                return 0;
            }

            var counts = PriceTypes.Where(t => price.FromType(t) > 0)
                .Select(t => Math.Floor(resources.FromType(t) / price.FromType(t)))
                .ToList();
            return counts.Count == 0 ? 0 : (int)Math.Max(0, Math.Min(counts.Min(), int.MaxValue));
        }

        /// <summary>
        /// Construction blocks are also limited by the blocks the player may still get.
        /// </summary>
        public static int CaltulateAvalaibelConstructionBlocksQuantity(UserReadGuard user, Resources resources, Resources price)
        {
            return Math.Min(CaltulateAvalaibelQuantity(resources, price), user.Invitation.GetLeftConstructionBlocks());
        }
    }
}
