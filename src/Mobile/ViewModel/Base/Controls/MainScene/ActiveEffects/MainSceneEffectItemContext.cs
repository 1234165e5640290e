/*
 * One row of the active effects list. It shows a type id, a flag saying whether it is a user
 * effect, and a countdown text. The countdown is refreshed on normalization ticks until it becomes
 * empty. The list passes in Params through Set, and RefreshOnNormalized relies on the effect
 * reference and black market type stored there.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.ActiveEffects
{
    public class MainSceneEffectItemContext : RefreshableContext, ISettableContext2<MainSceneEffectItemContext.Params>
    {
        private UserRef<EffectItem> _effectUserRef;
        private BlackMarketItemTypeId _blackMarketItemTypeId;
        public readonly StringProperty Duration = new StringProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly BoolProperty IsEffect = new BoolProperty();

        public void Set(Core.Model.Gameplay.UserReadGuard user, Params data)
        {
            // A row counts as an effect only if it has an active state. Otherwise it is a black
            // market item, and its type id is cast to the effect type id for TypeId.
            var isEffect = data.Effect != null && data.Effect.ActiveState != null;
            if (isEffect)
            {
                // The effect is kept as a user reference and read back through the current guard
                // in RefreshOnNormalized.
                _effectUserRef = new UserRef<EffectItem>(user, data.Effect);
            }
            _blackMarketItemTypeId = data.BmTypeId;

            IsEffect.Set(isEffect);
            TypeId.Set((int)(!isEffect ? (EffectTypeId)data.BmTypeId : data.Effect.TypeId));
            Duration.Set(BlackMarketItemHelper.GetActiveEffectDurationString(user, BlackMarketItemTypeId.EffectItems,
                data.Effect, null, DateFormatModes.Single));
        }

        protected override void Subscribe(Core.Model.Gameplay.UserReadGuard user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(Core.Model.Gameplay.UserReadGuard user)
        {
            var durationString = BlackMarketItemHelper.GetActiveEffectDurationString(user, _blackMarketItemTypeId,
                _effectUserRef.IsNull ? null : _effectUserRef.Get(user), null, DateFormatModes.Single);
            
            Duration.Set(durationString);

            // Once the text is empty, normalization refreshes stop for this row.
            if(string.IsNullOrEmpty(durationString))
                Subscriber.DisableOnNormalized();
        }

        public void OnClick()
        {
            AppViewModel.Forms.Open(FormType.MyItemsForm);
        }
        
        /// <summary>
        /// Until is used only by the list, for ordering; the row itself never reads it.
        /// </summary>
        public struct Params
        {
            public BlackMarketItemTypeId BmTypeId;
            public EffectItem Effect;
            public DateTime Until;
        }
    }
}
