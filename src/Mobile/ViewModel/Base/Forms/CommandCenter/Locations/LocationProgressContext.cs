/*
 * Works out mine collection progress for a location row. The abstract base stores either a live
 * location reference or a note, marks itself dirty so a refresh follows, and fills shared texts
 * through two abstract hooks. The concrete class feeds those hooks from live location data and
 * adds next-collection and stop-time texts. The normalized tick refreshes the stop time; for live
 * locations it also reruns Update, and it switches itself off once the maximum collection time is
 * reached or the stop time has run out.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations
{
	public abstract class LocationProgressBaseContext : RefreshableContext
	{
		protected UserRef<Location> LocationRef;
		protected LocationNote LocationNote;
        public readonly StringProperty AvailableResources = new StringProperty();
        public readonly FloatProperty Progress = new FloatProperty();
        public readonly StringProperty MaxCollectionTime = new StringProperty();
        public readonly BoolProperty AvailableToCollect = new BoolProperty();
        public readonly StringProperty StopTime = new StringProperty();

        protected LocationProgressBaseContext()
        {}

        /// <summary>
        /// A null reference is ignored and the previous target kept. Setting a reference does not
        /// clear a stored note; RefreshOnNormalized checks the reference first.
        /// </summary>
        public void Set(UserRef<Location> locationRef)
        {
            if (locationRef.IsNull)
            {
                return;
            }
            LocationRef = locationRef;
            MarkAsDirty();
        }

        public void Set(LocationNote locationNote)
        {
            if (locationNote == null)
            {
                return;
            }
            LocationNote = locationNote;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            Update(user);
        }

        /// <summary>
        /// Both values are rounded up for display, so 12.1 collected against a limit of 500 shows
        /// as "13/500".
        /// </summary>
        protected virtual void Update(UserReadGuard user)
        {
            double collected;
            double limit;
            float progress;
            GetProgressParameters(user, out collected, out limit, out progress);
            AvailableResources.SetFormat("{0}/{1}", Math.Ceiling(collected), Math.Ceiling(limit));
            Progress.Set(progress);
            AvailableToCollect.Set(IsAvailableToCollect(user));
        }

        protected abstract bool IsAvailableToCollect(UserReadGuard user);
        protected abstract void GetProgressParameters(UserReadGuard user, out double collectedResources, out double limitResources,
            out float progressValue);

        /// <summary>
        /// A missing or non-positive span is shown as "0" instead of a formatted duration.
        /// </summary>
        protected static string ValidateTime(TimeSpan? val)
        {
            return val == null || !CheckDuration(val) ? "0" : FormatHelper.GetDateTimeString(val.Value, DateFormatModes.ThreeValues);
        }

        protected static bool CheckDuration(TimeSpan? time)
        {
            return time != null && time.Value.TotalSeconds > 0;
        }
    }

    public class LocationProgressContext : LocationProgressBaseContext
	{
        public readonly StringProperty NextCollectionTime = new StringProperty();

        public LocationProgressContext()
        {}

        protected override void RefreshOnNormalized(UserReadGuard user)
		{
            // Starts as a zero span, so with neither a reference nor a note set, StopTime shows
            // "0".
            TimeSpan? leftMineStopTime = new TimeSpan();
            if (!LocationRef.IsNull)
            {
                Update(user);
                var location = LocationRef.Get(user);
                leftMineStopTime = user.Locations.GetLeftMineStopTime(location);
                if (user.Locations.CheckLastMaxCollectionTime(location) || !CheckDuration(leftMineStopTime))
                {
                    // Stops the normalized ticking once nothing is left to count down.
                    Subscriber.DisableOnNormalized();
                }
            }
            else if(LocationNote!=null)
            {
                leftMineStopTime = AppModel.LocationNotes.GetLeftMineStopTime(LocationNote);
            }
		    StopTime.Set(ValidateTime(leftMineStopTime));
		}

        protected override bool IsAvailableToCollect(UserReadGuard user)
        {
            var leftCollectionTime = user.Locations.GetMineLeftNextCollectionTime(LocationRef.Get(user));
            // A null or elapsed wait means the mine can be collected now.
            return leftCollectionTime == null || leftCollectionTime.Value.TotalSeconds <= 0;
        }

        protected override void GetProgressParameters(UserReadGuard user, out double collectedResources, out double limitResources,
            out float progressValue)
        {
            var location = LocationRef.Get(user);
            // A location that resolves to null yields zero collected, zero limit and zero
            // progress.
            collectedResources = location != null ? user.Locations.GetMineResourceCollected(location) : 0;
            limitResources = location != null ? location.GameData.MineData.CollectedResourceLimit : 0;
            // Converts the percent into a 0 to 1 fraction: 45 becomes 0.45.
            progressValue = location != null ? (float)user.Locations.GetMineResourceBufferFilledPercent(location) / 100 : 0;
        }

        protected override void Update(UserReadGuard user)
		{
            base.Update(user);
            // For note-backed rows, NextCollectionTime and MaxCollectionTime are left as they
            // were.
            if (LocationRef.IsNull)
            {
                return;
            }
            var location = LocationRef.Get(user);
            var timeSpan = user.Locations.GetMineLeftNextCollectionTime(location);
            NextCollectionTime.Set(SetNextCollectionTime(timeSpan));
            MaxCollectionTime.Set(ValidateTime(user.Locations.GetMineLeftMaxCollectionTime(location)));
        }

        private static string SetNextCollectionTime(TimeSpan? timeSpan)
        {
            // Once the wait is missing or elapsed, the text switches to the localized collect
            // button label.
            return timeSpan == null || !CheckDuration(timeSpan)
                ? Localizer.Instance.Localize("forms-commandCenter-locationsButtonCollectResources")
                : FormatHelper.GetDateTimeString(timeSpan.Value, DateFormatModes.Full);
        }
    }
}
