/*
 * Troops tab of the black market, with sub-tabs for strategic, infantry and technic troops plus
 * text for the remaining daily purchase limit or the time until it resets. Subscribe listens for
 * troop and level changes, and it also listens for normalization ticks when the strategic limit is
 * used up so that the countdown keeps moving. OnChange is hooked while the tab is enabled and on
 * refresh. It sets CurrentTabContext, rebuilds the limit texts and raises OnCategoryChange with a
 * description key. SetStrategicLimit and SetNormalLimit ask for a resubscribe when the exhausted
 * state stops matching the tick subscription.
 */
using System;
using System.Globalization;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
    public class MilitaryBlackMarketTroopsContext : RootTabsContext<Categories>, BlackMarketBaseContext.IBMTabContext
    {
        /// <summary>
        /// These indices must match the order of the sub-tabs passed to the base constructor.
        /// </summary>
        private const int StrategyTroopsTabIndex = 0;
        private const int InfantryTroopsTabIndex = 1;
        private const int TechnicTroopsTabIndex = 2;

        /// <summary>
        /// Receives the localization key of the selected category's description.
        /// </summary>
        public event Action<string> OnCategoryChange;

        /// <summary>
        /// Records whether Subscribe turned on ticks, which it does only when the strategic
        /// remainder was zero at that moment.
        /// </summary>
        private bool _isOnNormalize;

        public readonly StringProperty AvailableNormalAmount = new StringProperty();
        public readonly StringProperty AvailableStrategicAmount = new StringProperty();
        public readonly VariableContext<MilitaryBlackMarketTroopsTabBaseContext> CurrentTabContext;

        public MilitaryBlackMarketTroopsContext()
            : base(TabsType.Simple, new MilitaryBlackMarketTroopsTabBaseContext(Categories.StrategyTroops), new MilitaryBlackMarketTroopsTabBaseContext(Categories.InfantryTroops), new MilitaryBlackMarketTroopsTabBaseContext(Categories.TechnicTroops))
        {
            // Starts empty and is filled by OnChange.
            CurrentTabContext = new VariableContext<MilitaryBlackMarketTroopsTabBaseContext>(null);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Troops.OnTroopsChanged);
            Subscriber.Enable(user.Experience.OnLevelChanged);
            // Only the strategic remainder decides this; an exhausted normal limit alone does not
            // turn on ticks.
            _isOnNormalize = GetStrategicAmount(user) == 0;
            if (_isOnNormalize)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();
            // The handler is hooked on enable and removed on disable, so repeated enable cycles do
            // not stack handlers.
            OnTabChanged += OnChange;
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            OnTabChanged -= OnChange;
        }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            // After the base refresh, the current sub-tab and the limit texts are brought back in
            // sync.
            OnChange();
        }

        /// <param name="user">Модель пользователя</param>
        public void SetLimits(UserReadGuard user)
        {
            // Only the string for the selected sub-tab is filled; the other stays empty, and an
            // unknown index clears both.
            var localizer = Localizer.Instance;
            var strategicTroopsAmount = GetStrategicAmount(user);
            var commonAmount = GetNormalTroopsAmount(user);

            var setAvailableStrategicAmount = string.Empty;
            var setAvailableNormalAmount = string.Empty;

            switch (Tabs.Index)
            {
                case StrategyTroopsTabIndex:
                    // A zero remainder switches to the available-after text with the countdown
                    // until the reset.
                    setAvailableStrategicAmount = strategicTroopsAmount != 0
                        ? string.Format(localizer.Localize("forms-blackMarket-strategyTroops-limit"), strategicTroopsAmount.ToString(CultureInfo.InvariantCulture))
                        : string.Format(localizer.Localize("forms-blackMarket-strategyTroops-availableAfter"), FormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user), DateFormatModes.Full, false, false));
                    break;

                case InfantryTroopsTabIndex:
                case TechnicTroopsTabIndex:
                    setAvailableNormalAmount = commonAmount != 0
                        ? string.Format(localizer.Localize("forms-blackMarket-troops-limit"), commonAmount.ToString(CultureInfo.InvariantCulture))
                        : string.Format(localizer.Localize("forms-blackMarket-troops-availableAfter"), FormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user), DateFormatModes.Full, false, false));
                    break;
            }

            AvailableNormalAmount.Set(setAvailableNormalAmount);
            AvailableStrategicAmount.Set(setAvailableStrategicAmount);
        }

        public void SetStrategicLimit(UserReadGuard user)
        {
            string strategicKey;
            string strategicValue;
            var strategicAmount = GetStrategicAmount(user);
            if (strategicAmount == 0)
            {
                strategicKey = "forms-blackMarket-strategyTroops-availableAfter";
                strategicValue = FormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user), DateFormatModes.Full, false, false);
            }
            else
            {
                strategicKey = "forms-blackMarket-strategyTroops-limit";
                strategicValue = strategicAmount.ToString(CultureInfo.InvariantCulture);
            }

            AvailableStrategicAmount.SetLocalizedValue(strategicKey, strategicValue);

            // XOR fires on a mismatch: the limit reached while no ticks are subscribed (true ^
            // false), or the remainder back above zero while ticking (false ^ true), so Subscribe
            // can re-evaluate _isOnNormalize.
            if ((strategicAmount == 0) ^ _isOnNormalize)
            {
                MarkAsDirtyAndResubscribe();
            }
        }

        public void SetNormalLimit(UserReadGuard user)
        {
            // Here only the technic tab shows the normal limit; infantry and strategic get an
            // empty string.
            if (Tabs.Index != TechnicTroopsTabIndex)
            {
                AvailableNormalAmount.Set(string.Empty);
                return;
            }

            string normalKey;
            string normalAmount;
            var amount = GetNormalTroopsAmount(user);
            if (amount == 0)
            {
                normalKey = "forms-blackMarket-troops-availableAfter";
                normalAmount = FormatHelper.GetDateTimeString(GetLeftTimeToUnlockBuying(user), DateFormatModes.Full, false, false);
            }
            else
            {
                normalKey = "forms-blackMarket-troops-limit";
                normalAmount = amount.ToString(CultureInfo.InvariantCulture);
            }

            AvailableNormalAmount.SetLocalizedValue(normalKey, normalAmount);
            // Compared against the flag set from the strategic remainder, not from this normal
            // remainder.
            if ((amount == 0) ^ _isOnNormalize)
            {
                MarkAsDirtyAndResubscribe();
            }
        }

        protected static int GetStrategicAmount(UserReadGuard user)
        {
            // Remainder is the daily limit minus today's purchases; for example, a limit of 10
            // with 7 bought gives 3.
            return StaticData.Current.BlackMarketData.StrategyTroopsPurchasesDailyLimit - user.BlackMarket.StrategyTroopsPurchasesCount;
        }

        protected static int GetNormalTroopsAmount(UserReadGuard user)
        {
            return StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit - user.BlackMarket.TroopsPurchasesCount;
        }

        /// <summary>
        /// Time from the user's normalization time to the next UTC midnight on the server clock;
        /// for example, both at 22:30 gives 1 hour 30 minutes.
        /// </summary>
        protected static TimeSpan GetLeftTimeToUnlockBuying(UserReadGuard user)
        {
            var currentDate = AppModel.ServerTime.UtcNow;
            var currentDateTomorrow = currentDate.Date.AddDays(1);
            return currentDateTomorrow - user.Normalization.Time;
        }

        private void OnChange()
        {
            // The as-cast yields null if the tab at that index is not a troops tab context.
            CurrentTabContext.SetValue(Tabs[Tabs.Index] as MilitaryBlackMarketTroopsTabBaseContext);

            // The guard is disposed at the end of the using block, so the user is read only while
            // the limits are set.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                SetLimits(user);
            }

            // With no listeners, only the tab context and the limits are updated.
            if (OnCategoryChange == null)
            {
                return;
            }

            // The key is chosen by the category in Data; any other category raises nothing.
            switch (Data)
            {
                case Categories.InfantryTroops:
                    OnCategoryChange("forms-blackMarket-troops-infantryTabDescription");
                    break;
                case Categories.TechnicTroops:
                    OnCategoryChange("forms-blackMarket-troops-technicTabDescription");
                    break;
                case Categories.StrategyTroops:
                    OnCategoryChange("forms-blackMarket-troops-strategicTabDescription");
                    break;
            }
        }
    }
}
