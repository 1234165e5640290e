/*
 * Builds the active-items tab. On each effects change it reads the user's effects and sorts them
 * into unit, sector, resource and misc lists through EffectsDataGetters. It also fills the
 * alliance tactics block using the user's alliance id. Refresh must run FillData first, because
 * the three counters read the lists it sets. The hide-expired action removes finished states and
 * then marks the tab dirty.
 */
using System;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Effects.Commands;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public class ActiveItemsTabContext : ConstantTabContext<Categories>
    {
        public readonly ContextList<ActiveEffectItemContext> UnitsItems = new ContextList<ActiveEffectItemContext>();
        public readonly ContextList<ActiveEffectItemContext> SectorItems = new ContextList<ActiveEffectItemContext>();
        public readonly ContextList<ActiveEffectItemContext> ResourcesItems = new ContextList<ActiveEffectItemContext>();
        public readonly ContextList<ActiveEffectItemContext> MiscItems = new ContextList<ActiveEffectItemContext>();
        public readonly EffectsItemContext EffectsItem = new EffectsItemContext();
        
        public readonly IntProperty ActiveItemsCount = new IntProperty();
        public readonly IntProperty AllItemsCount = new IntProperty();
        public readonly IntProperty ExpiredItemsCount = new IntProperty();

        public override Categories Data
        {
            get { return Categories.ActiveItems; }
        }

        /// <summary>
        /// Ties the tab's refresh to the effects-changed event of the user's effect model.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Effect.OnEffectsChanged);
        }

        /// <summary>
        /// Example: an alliance block with Count 1 plus three unit items, one of them expired,
        /// gives ActiveItemsCount 1 + 2 = 3, ExpiredItemsCount 1 and AllItemsCount 4. The alliance
        /// block is never counted as expired.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            FillData(user);
            // Active effects are counted from the four lists, so only effects the lists show are
            // counted here.
            ActiveItemsCount.Set(EffectsItem.Count + UnitsItems
                .Union<ActiveEffectItemContext>(SectorItems)
                .Union(ResourcesItems)
                .Union(MiscItems).Count(context => !context.IsExpired));
            // Union drops duplicates under the context type's equality before counting, as it does
            // for the active count above.
            ExpiredItemsCount.Set(UnitsItems
                .Union<ActiveEffectItemContext>(SectorItems)
                .Union(ResourcesItems)
                .Union(MiscItems).Count(context => context.IsExpired));
        }

        protected void FillData(UserReadGuard user)
        {
            // ToList reads the effects once, so each of the four lazy getters below filters the
            // same snapshot instead of querying the effect model again.
            var allEffects = user.Effect.GetAllEffects(true).ToList();
            UnitsItems.Set(EffectsDataGetters.GetUnitsActiveEffects(allEffects));
            SectorItems.Set(EffectsDataGetters.GetSectorActiveEffects(allEffects));
            ResourcesItems.Set(EffectsDataGetters.GetResourcesActiveEffects(allEffects));
            MiscItems.Set(EffectsDataGetters.GetMiscActiveEffects(allEffects));
            EffectsItem.Set(user, user.Alliance.UserAllianceId);
            // EffectsItem.Count is 0 or 1, so the alliance block adds at most one item to this
            // total.
            AllItemsCount.Set(EffectsItem.Count + UnitsItems.Count + SectorItems.Count + ResourcesItems.Count + MiscItems.Count);
        }

        public void OnHideAllExpired()
        {
            // MarkAsDirty is passed as the completion callback, so the tab is refreshed only after
            // the command reports it has finished.
            new RemoveFinishedStatesCmd().IfFinished(MarkAsDirty).Execute();
        }
    }
}
