/*
 * Shared base for the temporary-skin views, holding the skin type id, defence bonus text, title
 * and bonus list that subclasses fill in their Set methods.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo;
    
namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
    public abstract class TemporarySkinBaseContext : SimpleContext
    {
        public readonly IntProperty SkinTypeId = new IntProperty();
        public readonly StringProperty DefBonusValue = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly ContextList<TemporarySkinBonusItemContext> Bonuses = new ContextList<TemporarySkinBonusItemContext>();

        protected void OnOpenOffer()
        {
            // Opens the bank form with a state that scrolls it to the offer for the current
            // SkinTypeId, so a subclass must have set that id first.
            AppViewModel.Forms.Open(FormType.BankForm, new BankContext.State((int)SkinTypeId, BankContext.ScrollToType.SkinTypeId));
        }
    }
}
