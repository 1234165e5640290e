/*
 * Adds a countdown, a title and a description panel that hides itself to the alliance mission
 * info. SetInfo stores the mission end time and whether the mission is completed. From these it
 * decides whether the timer is shown and picks one of three title texts. On each normalization
 * tick, RefreshOnNormalized advances the description counter and rewrites the remaining time. Once
 * the time runs out, it stops listening to ticks and marks the context dirty so that it is
 * refreshed.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;

namespace Assets.Mobile.ViewModel.Military.Forms.AllianceMissionForm
{
    public class MilitaryAllianceMissionInfoContext : AllianceMissionInfoContext
    {
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty TextTitle = new StringProperty();
        public readonly BoolProperty ShowTimer = new BoolProperty();
        public readonly BoolProperty ShowDescription = new BoolProperty();

        /// <summary>
        /// Counted in normalization ticks and compared against the int counter, so the description
        /// hides on the fifth tick after it is shown.
        /// </summary>
        private const float DescriptionDuration = 5;

        private int _currentDuration;
        private bool _missionCompleted;
        private DateTime? _activeMissionTimeTo;

        public MilitaryAllianceMissionInfoContext()
        {

        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (ShowDescription)
            {
                // Counts ticks only while the description is visible.
                _currentDuration++;
                if (_currentDuration >= DescriptionDuration)
                {
                    ShowDescription.Set(false);
                }
            }
            // Empty when there is no end time or when the end is already reached.
            var duration = _activeMissionTimeTo == null ? string.Empty : GetMissionTime(user, _activeMissionTimeTo.Value);
            Duration.Set(duration);
            // While time remains, the tick subscription stays active.
            if (!string.IsNullOrEmpty(duration))
            {
                return;
            }

            // Time is up: further ticks are dropped and a refresh is requested so the finished
            // state is shown.
            Subscriber.DisableOnNormalized();
            MarkAsDirty();
        }

        protected override void SetInfo(UserReadGuard user, AllianceMission mission)
        {
            base.SetInfo(user, mission);
            _activeMissionTimeTo = mission.DateTo;
            _missionCompleted = mission.MissionState == AllianceMissionState.Completed;
            // The timer shows only while the end time is still ahead and the mission is not
            // completed.
            ShowTimer.Set(!string.IsNullOrEmpty(GetMissionTime(user, mission.DateTo)) && !_missionCompleted);

            SetTitleText();
        }

        /// <summary>
        /// Title priority: completed first, then the timer; otherwise the end has passed without
        /// completion, which shows the completing text.
        /// </summary>
        private void SetTitleText()
        {
            if (_missionCompleted)
            {
                TextTitle.SetLocalizedValue("forms-allianceMissionForm-missionCompleted");
            }
            else if (ShowTimer)
            {
                 TextTitle.SetLocalizedValue("forms-allianceMissionForm-completionTime");   
            }
            else
            {
                TextTitle.SetLocalizedValue("forms-allianceMissionForm-missionIsCompleting");   
            }
        }

        private static string GetMissionTime(UserReadGuard user, DateTime timeTo)
        {
            var time = timeTo - user.Normalization.Time;
            // For example, an end 90 seconds after the normalization time gives a formatted 90
            // seconds, while an end at or before it gives an empty string.
            return time.TotalSeconds <= 0
                    ? string.Empty
                    : FormatHelper.GetDateTimeString(time, DateFormatModes.Full, true, false);
        }

        public void ShowHideDescription()
        {
            ShowDescription.Set(!ShowDescription);
            if (ShowDescription)
            {
                // Opening the panel restarts the count, so it always gets the full five ticks.
                _currentDuration = 0;
            }
        }
    }
}
