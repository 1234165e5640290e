/*
 * Backs one global event entry shown either as a sector button or as a list item. `Set` copies the
 * `Params` into properties and fields and asks virtual hooks for the event id and expiration time.
 * It then formats the remaining duration and its title. A list item, or a button with active
 * events, refreshes on every normalization tick, rewriting the duration between the
 * `OnNormalizeStart` and `OnNormalizeFinished` hooks. When no time remains, it stops ticking and
 * calls the accumulated finish callbacks. `Click` opens the tournament selector for sector buttons
 * and defers to `ClickListItem` for list items.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using System;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Common;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class GlobalEventSelectorItemContext : RefreshableContext, ISettableContext2<GlobalEventSelectorItemContext.Params>
    {
        public enum UsageType
        {
            SectorButton,
            ListItem
        }
        public class Params
        {
            public QuestState State;
            public Discount Discount;
            public GlobalEvent Event;
            public long EventId;
            public UsageType UsageType;
            public GlobalEventsHelper.EventType EventType;
            public int Amount;
            public int GeneralEventsAmount;
            public int CompletedGlobalEventsCount;
            public bool AdditionalParameter;
            public Action OnDurationFinish;
            public GlobalEventState EventStateId;
        }

        public readonly StringProperty DeadlineTimeText = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty IconUrl = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty QuestStateText = new StringProperty();
        public readonly StringProperty ComplexityValue = new StringProperty();
        public readonly IntProperty EventTypeId = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty CollectedPoints = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty StateId = new IntProperty();
        public readonly IntProperty Amount = new IntProperty();
        public readonly IntProperty CompletedGlobalEventsCount = new IntProperty();
        public readonly IntProperty ComplexityIndex = new IntProperty();
        public readonly IntProperty RequiredAllianceCityLevel = new IntProperty();
        /// <summary>
        /// Starts at -1.
        /// </summary>
        public readonly IntProperty EventStateId = new IntProperty(-1);
        public readonly DoubleProperty TournamentMultiplierValue = new DoubleProperty();
        public readonly BoolProperty RewardExistance = new BoolProperty();
        public readonly BoolProperty ShowIcon = new BoolProperty();
        public readonly BoolProperty IsActive = new BoolProperty();
        public readonly ContextList<FlagPointsWeightItemContext> CapturedFlagsList = new ContextList<FlagPointsWeightItemContext>();

        /// <summary>
        /// Multicast: each `Set` or `SetCallback` call appends another handler, and none are
        /// removed here.
        /// </summary>
        protected Action _onDurationFinish;
        protected UserRef<QuestState> State;
        protected UsageType TypeOfUsage;
        private int _activeEvntsAmount;
        private int _generalEventsAmount;
        protected DateTime? ExpirationTime;
        /// <summary>
        /// Keeps -1, or the previous id, unless `GetEventId` returns a value.
        /// </summary>
        protected long EventId = -1;

        public GlobalEventSelectorItemContext()
        { }

        public virtual void Set(UserReadGuard user, Params data)
        {
            _activeEvntsAmount = data.Amount;
            _generalEventsAmount = data.GeneralEventsAmount;

            var eventId = GetEventId(data);
            if (eventId.HasValue)
            {
                EventId = eventId.Value;
            }

            // Must be assigned before the duration strings below, which read `ExpirationTime`
            // through `GetDurationTime`.
            ExpirationTime = GetExpirationTime(user);
            CompletedGlobalEventsCount.Set(data.CompletedGlobalEventsCount);
            Amount.Set(data.Amount);
            EventTypeId.Set((int) data.EventType);
            TypeOfUsage = data.UsageType;
            Duration.Set(GetDurationTimeString(user));
            DeadlineTimeText.Set(GetDurationTitle(user));
            _onDurationFinish += data.OnDurationFinish;
            State = UserRef.Make(user, data.State);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // A sector button with zero active events never ticks, so its duration keeps the text
            // set in `Set`.
            if (TypeOfUsage == UsageType.ListItem || _activeEvntsAmount > 0)
            {
                Subscriber.EnableOnNormalized();
            }
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            OnNormalizeStart(user);

            var durationTimeString = GetDurationTimeString(user);
            Duration.Set(durationTimeString);
            DeadlineTimeText.Set(GetDurationTitle(user));

            OnNormalizeFinished(user);

            // A non-empty string means time remains, so ticking continues.
            if (!string.IsNullOrEmpty(durationTimeString))
            { return; }

            // Ticking is disabled before the callbacks run, so they fire once for the expiry
            // rather than on every later tick.
            Subscriber.DisableOnNormalized();

            if (_onDurationFinish != null)
            {
                _onDurationFinish();
            }
        }

        public void SetCallback(Action onDurationFinish)
        {
            _onDurationFinish += onDurationFinish;
        }

        protected virtual DateTime? GetExpirationTime(UserReadGuard user)
        {
            return null;
        }

        protected virtual long? GetEventId(Params data)
        {
            return null;
        }

        protected string GetDurationTimeString(UserReadGuard user)
        {
            var durationTime = GetDurationTime(user);

            // Zero or negative time, including the no-expiration case, returns empty, which
            // `RefreshOnNormalized` treats as finished.
            if (durationTime.TotalSeconds <= 0)
            { return string.Empty; }

            // Sector buttons, or a list that holds exactly one general event, use the short
            // format. Every other case shows three values.
            var additionalMode = TypeOfUsage == UsageType.SectorButton || _generalEventsAmount == 1
                    ? DateFormatModes.Short
                    : DateFormatModes.ThreeValues;
            return FormatHelper.GetDateTimeString(durationTime, additionalMode);
        }

        protected virtual string GetDurationTitle(UserReadGuard user)
        {
            return string.Empty;
        }

        protected virtual void OnNormalizeStart(UserReadGuard user)
        {
        }

        protected virtual void OnNormalizeFinished(UserReadGuard user)
        {
        }

        /// <summary>
        /// Remaining time is expiration minus the user's normalized time, e.g. expiring at 12:00
        /// with normalized time 11:30 gives 30 minutes. The base hooks give no expiration, so the
        /// result is zero.
        /// </summary>
        protected virtual TimeSpan GetDurationTime(UserReadGuard user)
        {
            if (!ExpirationTime.HasValue)
            { return TimeSpan.Zero; }

            return ExpirationTime.Value - user.Normalization.Time;
        }

        protected virtual void ClickListItem()
        {

        }

        public void Click()
        {
            switch (TypeOfUsage)
            {
                case UsageType.SectorButton:
                    AppViewModel.Forms.Open(FormType.TournamentSelectorForm);
                    break;
                case UsageType.ListItem:
                    ClickListItem();
                    break;
            }
        }
    }

}
