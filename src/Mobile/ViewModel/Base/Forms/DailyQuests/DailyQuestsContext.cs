/*
 * Runs a daily quests form that shows quests of one kind at a time (daily, alliance or VIP) and
 * rebuilds its list from the user's quest states when the tab changes, when the form refreshes,
 * and when a quest starts or its reward is collected. TabIndex and CurrentState.Type mirror each
 * other through a shift of one, and SetTab reacts to tab changes only while the form is enabled.
 * LoadQuests counts quest states for all three kinds but lists only the current one, and it picks
 * the black market reset item that OnResetDailyQuestClick later needs. The countdown to the next
 * quest refresh is cached in _nextRefreshTime, which Refresh clears and SetTimer refills.
 * ResetDailyItemContext adds a trophy view of a black market reset-daily item.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.VIPItems;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.DailyQuests
{
    /// <summary>
    /// Form context whose State carries the quest kind to open with; that kind is also overwritten
    /// whenever the tab changes.
    /// </summary>
    public class DailyQuestsContext : FormContext<DailyQuestsContext.State>
    {
        /// <summary>
        /// Rebuilt by each LoadQuests call and holds only quests of the shown kind that have a
        /// matching description in static data.
        /// </summary>
        public readonly ContextList<DailyQuestItemContext> Items = new ContextList<DailyQuestItemContext>();

        public readonly BoolProperty VipsEnabled = new BoolProperty();

        /// <summary>
        /// Set true when any quest state of that kind is Completed. ResetFlags clears them before
        /// each rebuild, and OnQuestCompleted can also set them.
        /// </summary>
        public readonly BoolProperty CompletedPersonalQuests = new BoolProperty();
        public readonly BoolProperty CompletedCommonQuests = new BoolProperty();
        public readonly BoolProperty CompletedVipQuests = new BoolProperty();

        /// <summary>
        /// True only when a quest of the kind is in progress and no quest of that kind is
        /// completed.
        /// </summary>
        public readonly BoolProperty ShowPersonalQuestProgress = new BoolProperty();
        public readonly BoolProperty ShowCommonQuestProgress = new BoolProperty();
        public readonly BoolProperty ShowVipQuestProgress = new BoolProperty();

        /// <summary>
        /// Set after filtering. It is not touched when LoadQuests exits early because there is no
        /// quest data at all.
        /// </summary>
        public readonly BoolProperty NoDailyQuests = new BoolProperty();

        /// <summary>
        /// Set true when the reset-daily feature is on and a reset item was found for the current
        /// kind.
        /// </summary>
        public readonly BoolProperty DisableRestDailyUI = new BoolProperty();
        public readonly BoolProperty HasDailyResetItems = new BoolProperty();

        /// <summary>
        /// Counts of New quests per kind. Alliance quests count only while the user has an
        /// alliance, and VIP quests only while a VIP state is active.
        /// </summary>
        public readonly IntProperty PersonalQuestsCount = new IntProperty();
        public readonly IntProperty CommonQuestsCount = new IntProperty();
        public readonly IntProperty VipQuestsCount = new IntProperty();

        /// <summary>
        /// Zero-based index of the shown tab; while enabled, a change runs SetTab.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty();

        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty TimerTitle = new StringProperty();
        public readonly StringProperty VipTitle = new StringProperty();

        /// <summary>
        /// Flipped on every ResetFlags call, so its change matters rather than its value.
        /// </summary>
        public readonly BoolProperty CameraPositionReset = new BoolProperty();
        public readonly BoolProperty ShowAlert = new BoolProperty();

        /// <summary>
        /// Set while LoadQuests builds items if an in-progress quest of the shown kind is met, and
        /// cleared at the end of each LoadQuests.
        /// </summary>
        private bool _someQuestInProgress;
        /// <summary>
        /// True when there are no quest states and no DailyQuestData. LoadQuests and SetTimer then
        /// return early and leave earlier values in place.
        /// </summary>
        private bool _noQuests;
        private bool _completedQuestsLimitReached;
        /// <summary>
        /// Reset item chosen per kind by LoadQuests; while it is null, the reset click does
        /// nothing.
        /// </summary>
        private BlackMarketItem _blackMarketItem;
        /// <summary>
        /// One instance is handed to every item context. It is created in OnEnabled and flushed on
        /// disable and before a reset purchase.
        /// </summary>
        private CloseQuestContext _closeQuestsContext;
        /// <summary>
        /// Last kind chosen through SetTab; Refresh prefers it over the kind derived from TabIndex.
        /// </summary>
        private DailyQuestKind? _currentTab;
        /// <summary>
        /// Cached target time for the countdown, so normalization ticks need not query the quests
        /// again.
        /// </summary>
        private DateTime? _nextRefreshTime;

        /// <summary>
        /// Sets fixed texts and reads once whether the VIP feature is enabled for this user.
        /// </summary>
        protected override void Initialize(UserReadGuard user)
        {
            HelpText.Set("controls-wizardPopup-dailyQuests");
            TitleText.Set(Localizer.Instance.Localize("forms-dailyQuestsForm-formTitle"));

            VipsEnabled.Set(AppModel.Settings.Features.Vip.IsEnabled(user));
        }

        /// <summary>
        /// The close-quest context must exist before TabIndex is set, because any LoadQuests run
        /// hands it to the item contexts it builds.
        /// </summary>
        protected override void OnEnabled()
        {
            TabIndex.OnChange += SetTab;

            _closeQuestsContext = new CloseQuestContext();

            int type = ConvertDailyQuestTypeToTabIndex();
            TabIndex.Set(type);
        }

        /// <summary>
        /// Detaches the tab handler and flushes the shared close-quest context.
        /// </summary>
        protected override void OnDisabled()
        {
            TabIndex.OnChange -= SetTab;

            _closeQuestsContext.Flush();
        }

        /// <summary>
        /// Registers daily-quest changes, quest-state changes and user normalization as refresh
        /// sources.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Quests.DailyQuestsChanged);
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.EnableOnNormalized(user);
        }

        /// <summary>
        /// Turns the selected tab into a quest kind, stores it in both state and _currentTab,
        /// reloads the list and sets the alert. Each branch opens its own short user read.
        /// </summary>
        private void SetTab()
        {
            CurrentState.Type = ConvertTabIndexToDailyQuestType();
            _currentTab = CurrentState.Type;

            switch (CurrentState.Type)
            {
                case DailyQuestKind.Daily:

                    using (var user = AppModel.ReadUser())
                    {
                        LoadQuests(user, DailyQuestKind.Daily);
                    }

                    // The daily tab never needs an alert, so any alert left from another tab is
                    // cleared.
                    ShowAlert.Set(false);

                    break;
                case DailyQuestKind.Alliance:

                    using (var user = AppModel.ReadUser())
                    {
                        TryShowAllianceTab(user);
                    }

                    break;
                case DailyQuestKind.Vip:

                    using (var user = AppModel.ReadUser())
                    {
                        TryShowVipTab(user);
                    }

                    break;
            }

            // Reads back the kind just stored, so the VIP bonus title matches the tab being shown.
            DailyQuestKind type = ConvertTabIndexToDailyQuestType();
            VipTitle.Set(GetVipTitle(type));
        }

        /// <summary>
        /// Pushes the state's kind back into TabIndex and sets the alert for alliance and VIP tabs;
        /// the daily kind has no case, so its alert stays as it was. It then reloads the list,
        /// picks the timer title from the daily close limit and restarts the countdown.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            int type = ConvertDailyQuestTypeToTabIndex();
            TabIndex.Set(type);

            switch (ConvertTabIndexToDailyQuestType())
            {
                case DailyQuestKind.Alliance:

                    ShowAlert.Set(!user.Alliance.HasAlliance);

                    break;
                case DailyQuestKind.Vip:

                    ShowAlert.Set(user.Vip.ActiveState == null);

                    break;
            }

            DailyQuestKind dailyQuestKind = ConvertTabIndexToDailyQuestType();
            // _currentTab wins when set, so a refresh keeps the tab the user last picked.
            LoadQuests(user, _currentTab ?? dailyQuestKind);

            VipTitle.Set(GetVipTitle(_currentTab ?? dailyQuestKind));

            _completedQuestsLimitReached = user.Quests.IsClosedDailyLimitReached();

            string title = !_completedQuestsLimitReached
                ? Localizer.Instance.Localize("forms-dailyQuestsForm-timeDurationText")
                : Localizer.Instance.Localize("forms-dailyQuestsForm-completedQuestsLimitReached");

            TimerTitle.Set(title);

            // Clearing the cache makes SetTimer fetch a new next-refresh time after the quest data
            // may have changed.
            _nextRefreshTime = null;

            SetTimer(user);
        }

        /// <summary>
        /// Updates only the countdown and reuses the cached target time.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SetTimer(user);
        }

        /// <summary>
        /// Kind-to-tab mapping. For example, a kind whose numeric value is 2 gives tab 1, and
        /// ConvertTabIndexToDailyQuestType maps tab 1 back to 2.
        /// </summary>
        private int ConvertDailyQuestTypeToTabIndex()
        {
            return (int) CurrentState.Type - 1;
        }

        private DailyQuestKind ConvertTabIndexToDailyQuestType()
        {
            return (DailyQuestKind) (TabIndex.Value + 1);
        }

        /// <summary>
        /// The order of checks matters: with no quests the old text stays, with the limit reached
        /// the text is blanked, and otherwise it counts down. For example, a target of 10:30
        /// against a normalized time of 10:00 gives a 30-minute short string, while a past target
        /// or a null time gives an empty string.
        /// </summary>
        private void SetTimer(UserReadGuard user)
        {
            if (_noQuests)
            {
                return;
            }

            if (_completedQuestsLimitReached)
            {
                Time.Set(string.Empty);

                return;
            }

            if (!_nextRefreshTime.HasValue)
            {
                _nextRefreshTime = user.Quests.GetNextDailyQuestsTime();
            }

            TimeSpan? timeToUpdate = _nextRefreshTime - user.Normalization.Time;

            string time;

            if (timeToUpdate != null && timeToUpdate.Value.TotalSeconds >= 0)
            {
                time = FormatHelper.GetDateTimeString(timeToUpdate.Value, DateFormatModes.Short, false, false, false);
            }
            else
            {
                time = string.Empty;
            }

            Time.Set(time);
        }

        /// <summary>
        /// Loads VIP quests and shows the alert when the user has no active VIP state.
        /// </summary>
        private void TryShowVipTab(UserReadGuard user)
        {
            LoadQuests(user, DailyQuestKind.Vip);
            ShowAlert.Set(user.Vip.ActiveState == null);
        }

        /// <summary>
        /// Loads alliance quests and shows the alert when the user has no alliance.
        /// </summary>
        private void TryShowAllianceTab(UserReadGuard user)
        {
            LoadQuests(user, DailyQuestKind.Alliance);
            ShowAlert.Set(!user.Alliance.HasAlliance);
        }

        /// <summary>
        /// Clears and rebuilds Items for one kind while tallying New, InProgress and Completed
        /// states for every kind. It then updates the counters and progress flags, picks the reset
        /// item and its owned count, and clears _someQuestInProgress.
        /// </summary>
        private void LoadQuests(UserReadGuard user, DailyQuestKind kind)
        {
            Items.Clear();

            var personalQuestsCount = 0;
            var commonQuestsCount = 0;
            var vipQuestsCount = 0;

            var dailyQuests = user.Quests.GetDailyQuests().ToList();

            var personalQuestInProgres = false;
            var commonQuestInProgres = false;
            var vipQuestInProgres = false;

            // An early return here leaves Items empty while the counters and flags keep their
            // earlier values.
            _noQuests = dailyQuests.Count == 0 && user.Quests.DailyQuestData == null;

            if (_noQuests)
            {
                return;
            }

            // Clears the completed flags first so they reflect only the states being read now.
            ResetFlags();

            Items.Set(
                dailyQuests.Select(
                    questState =>
                    {
                        var itemContext = new DailyQuestItemContext.State();

                        // Quest ids in static data sit 180000 below the prototype id, so a
                        // PrototypeId of 180007 matches QuestId 7. SingleOrDefault throws if two
                        // descriptions share that id.
                        DailyQuestDescription quest = StaticData.Current.DailyQuestData.QuestDescriptions
                                                                .SingleOrDefault(
                                                                                 q =>
                                                                                     q.QuestId ==
                                                                                     questState.PrototypeId - 180000);

                        // States without a description are dropped and left out of every count.
                        if (quest == null)
                        {
                            return null;
                        }

                        // Counting happens before the kind filter, so the badges of the other tabs
                        // stay current.
                        switch (quest.Kind)
                        {
                            case DailyQuestKind.Daily:

                                switch (questState.StateId)
                                {
                                    case QuestStateId.New:
                                        personalQuestsCount++;
                                        break;
                                    case QuestStateId.InProgress:
                                        personalQuestInProgres = true;
                                        break;
                                    case QuestStateId.Completed:
                                        CompletedPersonalQuests.Set(true);

                                        break;
                                }

                                break;
                            case DailyQuestKind.Alliance:

                                switch (questState.StateId)
                                {
                                    case QuestStateId.New:
                                        if (user.Alliance.HasAlliance)
                                        {
                                            commonQuestsCount++;
                                        }

                                        break;
                                    case QuestStateId.InProgress:
                                        commonQuestInProgres = true;
                                        break;
                                    case QuestStateId.Completed:
                                        CompletedCommonQuests.Set(true);

                                        break;
                                }

                                break;
                            case DailyQuestKind.Vip:

                                switch (questState.StateId)
                                {
                                    case QuestStateId.New:
                                        if (user.Vip.ActiveState != null)
                                        {
                                            vipQuestsCount++;
                                        }

                                        break;
                                    case QuestStateId.InProgress:
                                        vipQuestInProgres = true;
                                        break;
                                    case QuestStateId.Completed:
                                        CompletedVipQuests.Set(true);
                                        break;
                                }

                                break;
                        }

                        // From here on, only quests of the requested kind become items.
                        if (quest.Kind != kind)
                        {
                            return null;
                        }

                        if (questState.StateId == QuestStateId.InProgress)
                        {
                            _someQuestInProgress = true;
                        }

                        itemContext.CloseQuestContext = _closeQuestsContext;
                        itemContext.Description = quest;
                        itemContext.StateRef = new UserRef<QuestState>(user, questState);
                        itemContext.Quest = user.Quests[questState.QuestId];
                        // A start button is active only for a New quest when no quest in progress
                        // has been seen yet.
                        itemContext.StartButtonEnabled = questState.StateId == QuestStateId.New && !_someQuestInProgress;
                        itemContext.OnQuestStarted = OnQuestStarted;

                        // Completed quests get no completion callback, since they cannot complete
                        // again.
                        if (questState.StateId != QuestStateId.Completed)
                        {
                            itemContext.OnQuestCompleted = OnQuestCompleted;
                        }

                        itemContext.OnRewardCollected = OnRewardCollected;

                        return itemContext;
                    }).Where(i => i != null));

            NoDailyQuests.Set(Items.Count == 0);

            PersonalQuestsCount.Set(personalQuestsCount);
            CommonQuestsCount.Set(commonQuestsCount);
            VipQuestsCount.Set(vipQuestsCount);

            ShowPersonalQuestProgress.Set(personalQuestInProgres && !CompletedPersonalQuests);
            ShowCommonQuestProgress.Set(commonQuestInProgres && !CompletedCommonQuests);
            ShowVipQuestProgress.Set(vipQuestInProgres && !CompletedVipQuests);

            int itemsCount = 0;

            // The reset item is chosen by CurrentState.Type, not by the kind argument.
            switch (CurrentState.Type)
            {
                case DailyQuestKind.Daily:

                    _blackMarketItem = StaticData.Current.BlackMarketData.GetType(10002);

                    if (_blackMarketItem != null)
                    {
                        itemsCount = user.BlackMarket.GetItemsCount(_blackMarketItem.Id);
                    }

                    break;
                case DailyQuestKind.Alliance:

                    _blackMarketItem = StaticData.Current.BlackMarketData.GetType(10003);

                    if (_blackMarketItem != null)
                    {
                        itemsCount = user.BlackMarket.GetItemsCount(_blackMarketItem.Id);
                    }

                    break;
                case DailyQuestKind.Vip:

                    // The first id is preferred and the second is used when the first is not
                    // found. The owned count adds the items of the chosen id to the items of the
                    // second id.
                    _blackMarketItem = StaticData.Current.BlackMarketData.GetType(10054) ??
                                       StaticData.Current.BlackMarketData.GetType(10004);

                    if (_blackMarketItem != null)
                    {
                        itemsCount = user.BlackMarket.GetItemsCount(_blackMarketItem.Id) +
                                     user.BlackMarket.GetItemsCount(10004);
                    }

                    break;
            }

            DisableRestDailyUI.Set(AppModel.Settings.Features.ResetDailyEnabled && _blackMarketItem != null);

            _someQuestInProgress = false;

            HasDailyResetItems.Set(itemsCount > 0);
        }

        /// <summary>
        /// Lowers the New count of the started kind for immediate feedback, then reloads, which
        /// sets the counts again from user data.
        /// </summary>
        private void OnQuestStarted(DailyQuestKind kind)
        {
            switch (kind)
            {
                case DailyQuestKind.Daily:

                    PersonalQuestsCount.Set(PersonalQuestsCount.Value - 1);

                    break;
                case DailyQuestKind.Alliance:

                    CommonQuestsCount.Set(CommonQuestsCount.Value - 1);

                    break;
                case DailyQuestKind.Vip:

                    VipQuestsCount.Set(VipQuestsCount.Value - 1);

                    break;
            }

            using (var user = AppModel.ReadUser())
            {
                LoadQuests(user, kind);
            }
        }

        /// <summary>
        /// Only the daily and alliance kinds have a VIP bonus title; any other kind gets an empty
        /// string.
        /// </summary>
        private static string GetVipTitle(DailyQuestKind dailyQuestKind)
        {
            switch (dailyQuestKind)
            {
                case DailyQuestKind.Daily:
                    return Localizer.Instance.Localize("forms-dailyQuestsForm-vipBonusForPersonalQuest");
                case DailyQuestKind.Alliance:
                    return Localizer.Instance.Localize("forms-dailyQuestsForm-vipBonusForAllianceQuest");
            }

            return string.Empty;
        }

        /// <summary>
        /// Does nothing without a reset item or while quest updating is locked for its kind.
        /// Otherwise it flushes pending closes and compares the user's resets used with the
        /// configured limit. If the limit is not reached, it opens the buy-and-use popup only when
        /// the list has room: for example, a maximum of 5 with 3 items opens the popup, while 5
        /// items shows the full alert.
        /// </summary>
        protected void OnResetDailyQuestClick()
        {
            if (_blackMarketItem == null ||
                QuestsHelper.CheckDailyQuestsUpdatingLock(_blackMarketItem.ResetDaily.DailyQuestKind))
            {
                return;
            }

            _closeQuestsContext.Flush();

            int usedBlackMarketItemResetDailyCount;
            int playerVipLevel;

            using (var user = AppModel.ReadUser())
            {
                usedBlackMarketItemResetDailyCount = user.BlackMarket.ResetDailyQuestCount;

                // A user without an active VIP state is treated as VIP level 0 when looking up the
                // maximum quest count.
                playerVipLevel = user.Vip.ActiveState == null ? 0 : user.Vip.VipLevel;
            }

            if (usedBlackMarketItemResetDailyCount < AppModel.Settings.Features.BlackMarket.UsedBlackMarketItemResetDailyLimit)
            {
                int maxQuestsCount = QuestsHelper.GetMaxDailyQuestsByKindAndVip(CurrentState.Type, playerVipLevel);

                if (maxQuestsCount > Items.Count)
                {
                    AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup,
                                             Popups.BuyAndUseItemPopup.BuyAndUseItemParamsBuilder.Build(_blackMarketItem.ResetDaily.DailyQuestKind));
                }
                else
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                                                        Localizer.Instance.Localize("forms-dailyQuestsForm-fullDailyQuestAlert"),
                                                        DialogResult.Ok,
                                                        true,
                                                        buttonColor: ButtonColor.Red);
                }
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(
                                                    Localizer.Instance.Localize("forms-dailyQuestsForm-limitExceededDailyQuestAlert"),
                                                    DialogResult.Ok,
                                                    true,
                                                    buttonColor: ButtonColor.Red);
            }
        }

        /// <summary>
        /// A completed quest leaves none in progress, so every start button is enabled again and
        /// the kind's completed flag replaces its progress indicator, without reloading.
        /// </summary>
        private void OnQuestCompleted(DailyQuestKind kind)
        {
            foreach (DailyQuestItemContext context in Items)
            {
                context.SetStartButtonEnabled(true);
            }

            switch (kind)
            {
                case DailyQuestKind.Daily:

                    CompletedPersonalQuests.Set(true);
                    ShowPersonalQuestProgress.Set(false);

                    break;
                case DailyQuestKind.Alliance:

                    ShowCommonQuestProgress.Set(false);
                    CompletedCommonQuests.Set(true);

                    break;
                case DailyQuestKind.Vip:

                    ShowVipQuestProgress.Set(false);
                    CompletedVipQuests.Set(true);

                    break;
            }
        }

        /// <summary>
        /// Collecting a reward changes the quest states, so the list is rebuilt for that kind.
        /// </summary>
        private void OnRewardCollected(DailyQuestKind kind)
        {
            using (var user = AppModel.ReadUser())
            {
                LoadQuests(user, kind);
            }
        }

        /// <summary>
        /// Clears the completed flags and flips CameraPositionReset so the view sees a change on
        /// every rebuild.
        /// </summary>
        private void ResetFlags()
        {
            CompletedPersonalQuests.Set(false);
            CompletedCommonQuests.Set(false);
            CompletedVipQuests.Set(false);

            CameraPositionReset.Set(!CameraPositionReset.Value);
        }

        /// <summary>
        /// The alliance alert opens the embassy on its alliances tab, and the VIP alert opens the
        /// black market VIP activators; the daily kind has no action.
        /// </summary>
        protected void AlertAction()
        {
            if (CurrentState.Type == DailyQuestKind.Alliance)
            {
                AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State
                {
                    TabToOpen = EmbassyContext.Tab.Alliances
                });
            }
            else if (CurrentState.Type == DailyQuestKind.Vip)
            {
                using (var user = AppModel.ReadUser())
                {
                    VipItemsHelper.OpenBlackMarket(user.BlackMarket.HasVipActivatorItem(), Categories.VipActivators);
                }
            }
        }

        public class State
        {
            /// <summary>
            /// Defaults to the daily kind when the form is opened without a chosen kind.
            /// </summary>
            public DailyQuestKind Type = DailyQuestKind.Daily;
        }
    }

    /// <summary>
    /// Reset-daily black market item that also shows the first trophy context built for its base
    /// item and count.
    /// </summary>
    public class ResetDailyItemContext : BlackMarketResetDailyItemContext
    {
        public readonly TrophyItemRegularContext ItemContext = new TrophyItemRegularContext();

        protected override void SetParameters(UserReadGuard user)
        {
            base.SetParameters(user);

            // FirstOrDefault yields null when no trophy context exists, and that null is passed on
            // to ItemContext.
            var context = TrophiesHelper.GetTrophiesContexts(BaseItem, user, Count).FirstOrDefault();

            ItemContext.Set(user, context);
        }
    }
}
