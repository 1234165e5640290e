/*
 * Builds the black-crystal tab of the black market by turning user data into seven lists of item
 * rows: skill points, daily resets, caravan boosts, power increases, extra favourite users,
 * shields and auto-hide. Subscribe registers the user's drawing-added event and black-market
 * item-change event with the Subscriber, and Refresh then rebuilds every list through
 * ContextList.Set. Caravan-boost and favourite-user rows get MarkAsDirty as their callback, so a
 * successful purchase there marks the tab for another refresh. The item getters and ResourceType
 * are virtual, so a subclass can change the currency or the item set. A help-panel flag is reset
 * whenever the tab is enabled and toggled by OnShowHelp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BlackCrystals {
    public class BlackCrystalsContext : ConstantTabContext<Categories>, BlackMarketBaseContext.IBMTabContext {
        public readonly ContextList<BlackMarketCaravansBoostContext> CaravansBoosts = new ContextList<BlackMarketCaravansBoostContext>();

        public readonly ContextList<ExtraFavouriteUsersItemContext> ExtraFavouriteUsers = new ContextList<ExtraFavouriteUsersItemContext>();

        public readonly ContextList<BlackMarketSkillPointsContext> SkillPoints = new ContextList<BlackMarketSkillPointsContext>();

        public readonly ContextList<BlackMarket.MiscItems.BlackMarketResetDailyItemContext> ResetDaily = new ContextList<BlackMarket.MiscItems.BlackMarketResetDailyItemContext>();
        
        public readonly ContextList<ForArmy.BlackMarketAutoHideItemContext> AutoHideItems = new ContextList<ForArmy.BlackMarketAutoHideItemContext>();
         
        public readonly ContextList<ForArmy.BlackMarketIncreasePowerItemContext> IncreasePowerItems = new ContextList<ForArmy.BlackMarketIncreasePowerItemContext>();

        public readonly ContextList<Shield.BlackMarketShieldItemContext> ShieldItems = new ContextList<Shield.BlackMarketShieldItemContext>();

        public readonly BoolProperty ShowHelp = new BoolProperty();

        public event Action<string> OnCategoryChange;

        /// <summary>
        /// Data is fixed to ProtoCrystals whatever TrySetData receives, so the tab always reports
        /// this one category.
        /// </summary>
        public override Categories Data {
            get { return Categories.ProtoCrystals; }
        }

        public override bool TrySetData(Categories cat) {
            var result = base.TrySetData(cat);

            // The help key is raised only when the base accepts the category, and it is the same
            // key for any category passed.
            if (result && OnCategoryChange != null) {
                OnCategoryChange.Invoke("forms-blackMarket-protoCrystals-help");
            }

            return result;
        }
        
        /// <summary>
        /// Only the reset-daily and auto-hide lookups read this; shield and increase-power lookups
        /// pass BlackCrystals directly, so overriding it leaves those two lists unchanged.
        /// </summary>
        protected virtual ResourceTypeId ResourceType {
            get { return ResourceTypeId.BlackCrystals; }
        }
        
        /// <summary>
        /// Each time the tab is enabled the help panel starts hidden, even if it was open before.
        /// </summary>
        protected override void OnEnabled() {
            ShowHelp.Set(false);
        }
        
        protected override void Subscribe(UserReadGuard user) {
            Subscriber.Enable<SceneObject>(user.Drawings.OnAdded);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        /// <summary>
        /// Each list is replaced on every refresh, not merged; auto-hide goes last through a
        /// virtual hook so a subclass can change only that step.
        /// </summary>
        protected override void Refresh(UserReadGuard user) {
            SkillPoints.Set(GetSkillPoints());
            ResetDaily.Set(GetResetDailyItems(user));
            CaravansBoosts.Set(GetCaravansBoosts(user));
            IncreasePowerItems.Set(GetIncreasePowerItems(user));
            ExtraFavouriteUsers.Set(GetExtraFavouriteUserItems(user));
            ShieldItems.Set(GetShieldItems(user));
            
            SetAutoHideItems(user);
        }

        protected virtual void SetAutoHideItems(UserReadGuard user) {
            AutoHideItems.Set(GetAutoHideItems(user));
        }

        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetShieldItems(UserReadGuard user) {
            // When the global map is not allowed the shield list is set empty and the provider is
            // never queried.
            if (!Mobile.ViewModel.Base.Controls.MainScene.Map.GlobalMapSectorsHelper.IsMapAllowed()) {
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
            }

            return BlackMarketItemsProvider.GetShieldItems(user, BlackMarketItemsProvider.State.BuyableItems,
                ResourceTypeId.BlackCrystals);
        }
     
        /// <summary>
        /// Lazy iterator: each available caravan boost type yields one row state, and its callback
        /// marks this tab dirty so a purchase leads to a rebuilt list.
        /// </summary>
        protected virtual IEnumerable<BlackMarketCaravansBoostContext.State> GetCaravansBoosts(UserReadGuard user) {
            foreach (var type in user.BlackMarket.AvailableCaravanBoostTypes) {
                yield return new BlackMarketCaravansBoostContext.State { Type = type, Callback = MarkAsDirty };
            }
        }
        
        protected virtual IEnumerable<ExtraFavouriteUsersItemContext.State> GetExtraFavouriteUserItems(UserReadGuard user) {
            foreach (var type in user.BlackMarket.AvailableExtraFavoriteUsersTypes) {
                yield return new ExtraFavouriteUsersItemContext.State
                                 {
                                     BoostType = type,
                                     Callback = MarkAsDirty
                                 };
            }
        }

        /// <summary>
        /// Yields a single 1, so SkillPoints always holds exactly one row, set up to buy one point.
        /// </summary>
        protected virtual IEnumerable<int> GetSkillPoints() {
            yield return 1;
        }

        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetResetDailyItems(UserReadGuard user) {
            return BlackMarketItemsProvider.GetResetDailyItems(user, BlackMarketItemsProvider.State.BuyableItems, ResourceType);
        }

        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(UserReadGuard user) {
            return BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.BuyableItems, ResourceType);
        }

        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetIncreasePowerItems(UserReadGuard user) {
            return BlackMarketItemsProvider.GetEffectItems(user, BlackMarketItemsProvider.State.BuyableItems, ResourceTypeId.BlackCrystals, true, BlackMarketItemsProvider.GetIncreasePowerIds());
        }
        
        /// <summary>
        /// Reads the current value through the ReadProperty&lt;bool&gt; cast and stores its
        /// negation, so each call flips the panel.
        /// </summary>
        public void OnShowHelp() {
            ShowHelp.Set(!(bool)(ReadProperty<bool>)ShowHelp);
        }  
    }
}
