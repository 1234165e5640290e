/*
 * Runs a teaser form for an upcoming global event, with title, description and countdown chosen by
 * the info type in the form state. Refresh fills the texts and, for the flags type, stores the
 * event's start date. The normalized refresh then recomputes the remaining time against server
 * time and closes the form once the start has passed.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentTeaserContext : FormContext<TournamentTeaserContext.State>
    {
        private DateTime? _time;

        public readonly IntProperty InfoType = new IntProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty Title = new StringProperty();

        public enum InfoTypes
        {
            None,
            Flags,
        }

        public class State
        {
            public InfoTypes InfoType;
            public GlobalEvent Event;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // With no stored start date the difference is null, the time text is empty and the
            // form stays open. Example: a start 90 seconds ahead shows 90 seconds; once the value
            // turns negative the form closes.
            var remainTime = (_time - AppModel.ServerTime.UtcNow);
            Time.Set(GetTimeString(remainTime));

            if (remainTime != null)
            {
                if (remainTime.Value.TotalSeconds < 0) Close();
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            CheckEmptyState();

            InfoType.Set((int) CurrentState.InfoType);

            SetInfo();
        }

        private void SetInfo()
        {
            switch (CurrentState.InfoType)
            {
                case InfoTypes.Flags:
                {
                    // Without an event or date filter the texts and countdown stay unset.
                    if (CurrentState.Event == null || CurrentState.Event.DateFilter == null) return;

                    _time = CurrentState.Event.DateFilter.DateFrom;
                    // Minimum alliance city level from the filter, or 0 when there is no alliance
                    // filter or no level.
                    var level = CurrentState.Event.AllianceFilter != null &&
                                CurrentState.Event.AllianceFilter.MinAllianceCityLevel.HasValue
                        ? CurrentState.Event.AllianceFilter.MinAllianceCityLevel.Value
                        : 0;

                    Description.SetLocalizedValue("forms-tournamentInfoForm-description-flags", level,
                        GetEffectsLifeTime());
                    Title.SetLocalizedValue("forms-tournamentInfoForm-title-flags");
                    break;
                }
            }
        }

        /// <summary>
        /// Bonus duration from the alliance city flag settings, formatted as a time span; empty
        /// when those settings are missing.
        /// </summary>
        private static string GetEffectsLifeTime()
        {
            var settings = AppModel.Settings.Features.AllianceCityFlag;

            return settings != null
                ? FormatHelper.GetDateTimeString(TimeSpan.FromHours(settings.BonusesDurationHours),
                    DateFormatModes.Full)
                : string.Empty;
        }

        private static string GetTimeString(TimeSpan? time)
        {
            return time != null ? FormatHelper.GetDateTimeString(time.Value, DateFormatModes.Full) : string.Empty;
        }
    }
}
