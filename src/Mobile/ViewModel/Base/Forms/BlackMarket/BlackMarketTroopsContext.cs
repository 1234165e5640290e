/*
 * Root troops tab holding the strategy, attacking and defensive subtabs. It shows the remaining
 * daily purchases for the current tab, using the strategy limit for the strategy tab and the
 * shared troops limit for the other two. When none are left, it shows a countdown to the next
 * server UTC day instead. The _isLimitReached flag, set by SetParams, decides whether Subscribe
 * enables normalized ticks. When the flag flips, SetParams calls MarkAsDirtyAndResubscribe so the
 * subscriptions are rebuilt. Category changes also raise OnCategoryChange with a description key,
 * and the extended subclass only swaps in extended subtabs.
 */
using System;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.TroopItems;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketTroopsContext : RootTabsContext<Categories>, BlackMarketBaseContext.IBMTabContext
    {
        /// <summary>
        /// Null arguments make the main constructor create default subtabs.
        /// </summary>
        public BlackMarketTroopsContext() : this(null, null, null)
        { }

        public readonly StringProperty AvailableAmount = new StringProperty();
        
        /// <summary>
        /// Subtab order is strategy, attacking, defensive; each null argument is replaced by a
        /// default tab for that category.
        /// </summary>
        public BlackMarketTroopsContext (BlackMarketStrategyTroopsTabContext strategy, BlackMarketTroopsTabContext attacking, BlackMarketTroopsTabContext defensive)
            : base(RootTabsBaseContext.TabsType.Simple, new ITabContext<Categories>[] {
                strategy ?? new BlackMarketStrategyTroopsTabContext(),
                attacking ?? new BlackMarketTroopsTabContext(Categories.AttackingTroops),
                defensive ?? new BlackMarketTroopsTabContext(Categories.DefensiveTroops)           
            })
        { }
        /// <summary>
        /// True while the last computed amount was zero; Subscribe reads it to decide on ticking.
        /// </summary>
        private bool _isLimitReached;
        private event Action<string> Changed;
        public event Action<string> OnCategoryChange {
            add {
                Changed += value;
            }
            remove {
                Changed -= value;
            }
        }

        public override bool TrySetData(Categories cat)
        {
            // The category is read before the base call changes Data, so a real switch can be
            // detected.
            var curCat = Data;
            var res = base.TrySetData(cat);
            if (res) {
                Notify();
                // The description is raised on every accepted category, but the limit text is
                // recomputed only when the category actually changed.
                if (curCat != cat) {
                    SetLimit();
                }
            }
            return res;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Troops.OnTroopsChanged);
            Subscriber.Enable(user.Experience.OnLevelChanged);
            // Normalized ticks run only while the limit is reached, so the countdown keeps
            // updating; RefreshOnNormalized then recomputes the text.
            if (_isLimitReached) {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void Initialize(UserReadGuard user)
        {
            Tabs.OnTabIndexChange += Notify;
        }
        
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SetLimit();
        }
        protected override void Refresh(UserReadGuard user)
        {
            // StaticData is checked only while the app is active; SetLimit reads
            // StaticData.Current either way.
            if (AppModel.IsActive) {
                if (StaticData.Current == null) {
                    throw new InvalidOperationException("Cannot init BlackMarketTroops without StaticData");
                }
            }
            SetLimit();
        }
        
        protected void GetOnEnableCallback(IContext cx) {
            SetLimit();
        }

        private void SetLimit()
        {
            var tab = Data;
            // Any other category leaves AvailableAmount unchanged.
            switch (tab)
            {
            case Categories.StrategyTroops:
                SetStrategyTroopsLimit();
                break;
            case Categories.AttackingTroops:
            case Categories.DefensiveTroops:
                SetTroopsLimit();
                break;
            }
        }

        protected override void OnTabIndexChangeByUser() {
            base.OnTabIndexChangeByUser();
            SetLimit();
        }

        public void SetStrategyTroopsLimit () {
            // It opens its own read guard instead of taking one, so it works from TrySetData and
            // tab changes outside a refresh.
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent()) {
                // Example: a daily limit of 3 with 1 purchase made gives 2.
                int amount = StaticData.Current.BlackMarketData.StrategyTroopsPurchasesDailyLimit - user.BlackMarket.StrategyTroopsPurchasesCount;
                SetParams(user, amount, "forms-blackMarket-strategyTroops-availableAfter", "forms-blackMarket-strategyTroops-limit");
            }
        }

        public void SetTroopsLimit () {
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent()) {
                int amount = StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit - user.BlackMarket.TroopsPurchasesCount;
                SetParams(user, amount, "forms-blackMarket-troops-availableAfter", "forms-blackMarket-troops-limit");
            }
        }

        private void Notify() {
            if (Changed == null) {
                return;
            }
            var descLocKey = string.Empty;
            var tab = Data;
            switch (tab)
            {
            case Categories.StrategyTroops:
                descLocKey = "forms-blackMarket-tabDescription-units-legendary";
                break;
            case Categories.AttackingTroops:
                descLocKey = "forms-blackMarket-tabDescription-units-offensive";
                break;
            case Categories.DefensiveTroops:
                descLocKey = "forms-blackMarket-tabDescription-units-defencive";
                break;
            }
            Changed(descLocKey);
        }

        private void SetParams(UserReadGuard user, int amount, string key1, string key2) {
            // Resubscribes only on a state change: the amount reaching zero while not flagged, or
            // becoming non-zero while flagged. A negative amount counts as not reached.
            if ((amount == 0 && !_isLimitReached) || (_isLimitReached && amount != 0)) {
                MarkAsDirtyAndResubscribe();
            }
            _isLimitReached = amount == 0;
            // The key is used as a format string with the amount or the countdown as {0}. key2
            // serves the remaining count, and key1 serves the countdown.
            var localizedStr = Localizer.Instance.Localize(!_isLimitReached ? key2 : key1);
            var amountString = !_isLimitReached
                ? amount.ToString(System.Globalization.CultureInfo.InvariantCulture)
                : FormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user), DateFormatModes.Full, false, false, false);
            AvailableAmount.Set(string.Format(localizedStr, amountString));
        }

        private static TimeSpan GetLeftTimeToUnlockBuying(UserReadGuard user)
        {
            // Next UTC day start by the server clock minus the user's normalization time, the same
            // rule as the resources tab.
            var nextDayBeginningTime = AppModel.ServerTime.UtcNow.Date.AddDays(1);
            return nextDayBeginningTime - user.Normalization.Time;
        }
    }

    /// <summary>
    /// Uses extended subtabs whose lists hold extended troop item contexts.
    /// </summary>
    public class BlackMarketTroopsExtendedContext : BlackMarketTroopsContext
    {
        public BlackMarketTroopsExtendedContext()
            : base(new BlackMarketStrategyTroopsExtendedTabContext(), 
            new BlackMarketTroopsTabExtendedContext(Categories.AttackingTroops),
            new BlackMarketTroopsTabExtendedContext(Categories.DefensiveTroops)) { }
    }
}
