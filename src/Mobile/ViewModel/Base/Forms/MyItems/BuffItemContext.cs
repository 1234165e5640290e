/*
 * Holds one buff row that shows either an active effect or a black-market offer, together with
 * interactivity and active flags.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.Core.Model.Gameplay.Effects;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public class BuffItemContext : SimpleContext, ISettableContext<BuffItemContext.Parameters>
    {
        /// <summary>
        /// Input for Set. A non-null Effect takes priority over BlackMarketItemParams.
        /// </summary>
        public class Parameters
        {
            public bool IsInterractuble;
            public bool IsActive;
            public BlackMarketItemBaseContext.Parameters BlackMarketItemParams;
            public EffectItem Effect;
        }

        public readonly BoolProperty IsInterractuble = new BoolProperty();
        public readonly BoolProperty IsActive = new BoolProperty();

        public readonly BlackMarketItemBaseContext BlackMarketItem = new BlackMarketItemBaseContext();
        public readonly ActiveEffectItemContext EffectItem = new ActiveEffectItemContext();

        /// <summary>
        /// Only one child context is updated per call. A non-null Effect fills EffectItem and
        /// leaves BlackMarketItem as it was; otherwise BlackMarketItem is set from the black-market
        /// parameters. The two flags are set in both cases.
        /// </summary>
        public virtual void Set(Parameters data)
        {
            if (data.Effect != null)
                EffectItem.Set(data.Effect);
            else
                BlackMarketItem.Set(data.BlackMarketItemParams);

            IsInterractuble.Set(data.IsInterractuble);
            IsActive.Set(data.IsActive);
        }
    }
}
