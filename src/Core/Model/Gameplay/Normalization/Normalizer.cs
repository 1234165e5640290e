/*
 * Advances a user's game state to a target time. In Full mode it repeatedly processes the earliest
 * due event among the normalizable objects, then closes with a final event at the target. Light
 * mode skips the per-object events. Entering Light mode snapshots the time, account resources and
 * local storages, and leaving it restores them unless told not to. Mode and the snapshot are
 * static, so every caller shares them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public static class Normalizer
    {
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static NormalizationMode Mode { get; private set; }
        static DateTime _fullModeNormalizationTime;
        static Resources _fullModeUserAccountResources;

        /// <summary>
        /// Pairs a building with a clone of its local storage; Resources stays null when there is
        /// none, and Restore writes that null back.
        /// </summary>
        class SavedStorage
        {
            public Resources Resources { get; private set; }
            public SceneObject Building { get; private set; }
            public SavedStorage(SceneObject building)
            {
                Building = building;
                if (building.BuildingInfo.LocalStorage != null)
                    Resources = building.BuildingInfo.LocalStorage.Clone();
            }
        }

        static List<SavedStorage> _localStorages = new List<SavedStorage>();

        public static void SetMode(UserEditGuard user, NormalizationMode mode, bool restoreResources = true)
        {
            if(Mode == mode)
                return;
            Mode = mode;
            if (mode == NormalizationMode.Light)
                Save(user);
            else if (restoreResources)
				Restore(user);

			Log.InfoFormat("{0} normalization mode set [Time: {1}, Resources: {2}]", mode, _fullModeNormalizationTime, _fullModeUserAccountResources.ToShortString());
		}

        static void Save(UserEditGuard user)
        {
            _fullModeNormalizationTime = user.Normalization.Time;
            _fullModeUserAccountResources = user.Resources.Raw.Clone();

            if (!AppModel.Settings.Features.LocalStorage.Enabled) return;
            _localStorages.Clear();
            // Only buildings whose current level defines a LocalStorageLimit are saved.
            foreach (var sceneObject in user.Sector.GetActiveBuildings())
            {
                var buildingLevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(sceneObject.Level);
                if (buildingLevelInfo.LocalStorageLimit != null)
                    _localStorages.Add(new SavedStorage(sceneObject));
            }
        }

        static void Restore(UserEditGuard user)
        {
            // Restoring the saved time and resources discards whatever Light mode computed since
            // Save.
            user.Normalization.Time = _fullModeNormalizationTime;
            user.Resources.Set(_fullModeUserAccountResources);
            
            if (!AppModel.Settings.Features.LocalStorage.Enabled)
                return;
            foreach (var localStorage in _localStorages)
                localStorage.Building.BuildingInfo.LocalStorage = localStorage.Resources;
        }

        public static DateTime Normalize(UserEditGuard user)
        {
            return Normalize(user, AppModel.ServerTime.UtcNow);
        }

        /// <summary>
        /// The target is rounded up first, and a target earlier than the user's time changes
        /// nothing. The final event runs only if the loop has not already landed exactly on the
        /// target.
        /// </summary>
        public static DateTime Normalize(UserEditGuard user, DateTime time)
        {
            time = NormalizeTime(time);

            if (user.Normalization.Time > time)
                return user.Normalization.Time;

            var changed = false;

            if (Mode == NormalizationMode.Full)
            {
                var normalizableObjects = user.RawGameData.GetNormalizableList();
                INEvent nevent;
                while ((nevent = GetNextEvent(user, normalizableObjects, time)) != null)
                {
                    ProcessEvent(user, nevent);
                    changed = true;
                }
            }

            if (user.Normalization.Time != time)
                ProcessEvent(user, MakeFinalEvent(time));

            // changed tells the buying update whether any object event was processed.
            user.Buying.Update(changed);
            user.Notifications.SetLastNormalizationTime(time);
            user.Normalization.OnNormalized.Enqueue();

            return user.Normalization.Time;
        }

        static INEvent MakeFinalEvent(DateTime time)
        {
            INEvent nevent;
            if (Mode == NormalizationMode.Full)
                nevent = new NEvent(time);
            else
                nevent = new NEventLight(time);
            return nevent;
        }

        /// <summary>
        /// Keeps the earliest event not later than time, narrowing time to each accepted one. On a
        /// tie the object enumerated last wins: events at 10, 5 and 5 select the third.
        /// </summary>
        static INEvent GetNextEvent(UserEditGuard cx, IEnumerable<INormalizable> objects, DateTime time)
        {
            INEvent nextEvent = null;
            foreach (var obj in objects)
            {
                var ev = obj.GetNextEvent(cx, time);
                if (ev == null)
                    continue;
                if (ev.Time > time)
                    continue;
                nextEvent = ev;
                time = nextEvent.Time;
            }
            return nextEvent;
        }

        /// <summary>
        /// Process receives the time before this event. An event earlier than that is still
        /// processed, but the time is left unchanged and a warning is logged.
        /// </summary>
        static void ProcessEvent(UserEditGuard user, INEvent e)
        {
            DateTime prev = user.Normalization.Time;

            if (prev <= e.Time)
            {
                user.Normalization.Time = e.Time;
            }
            else
            {
                Log.WarnFormat("NEvent normalization time is in past: {0} < {1}, {2}, {3}", e.Time, prev, e, user.Id);
            }

            e.Process(user, prev);
        }

		/// <summary>
		/// Rounds up to a multiple of 1000 ticks: 12345 ticks leaves remainder 345 and becomes
		/// 13000, while 13000 is unchanged.
		/// </summary>
		public static DateTime NormalizeTime(DateTime time)
		{
            long remainTicks = time.Ticks % 1000;
            if (remainTicks != 0)
				time = new DateTime(time.Ticks + (1000 - remainTicks));

            return time;
		}
    }
}
