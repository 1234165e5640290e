using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
    /// <summary>
    /// A trigger offer as the bank and the offer popup show it: the store price, the crystals the
    /// pack is worth, and its main and extra rewards.
    /// </summary>
    public class OfferInfoContext : BaseOfferInfoContext
    {
        public readonly DoubleProperty Price = new DoubleProperty();
        public readonly DoubleProperty GoldMoneyPrice = new DoubleProperty();
        public readonly ContextList<TrophyItemRegularContext> PrimaryRewards = new ContextList<TrophyItemRegularContext>();
        public readonly ContextList<TrophyItemRegularContext> SecondaryRewards = new ContextList<TrophyItemRegularContext>();

        protected override void RefreshImpl(UserReadGuard user, UserTriggerPromotion promotion)
        {
            // The store product can be missing while the promotion itself is valid.
            Price.Set(Product == null ? 0 : Product.Amount);
            GoldMoneyPrice.Set(TriggerPack.GoldMoneyPrice);
            PrimaryRewards.Set(user, TrophiesHelper.GetTrophyItemContexts(user, TriggerPack.PrimaryUserPrize));
            SecondaryRewards.Set(user, TrophiesHelper.GetTrophyItemContexts(user, TriggerPack.SecondaryUserPrize));
        }
    }
}
