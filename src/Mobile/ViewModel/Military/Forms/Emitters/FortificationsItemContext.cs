/*
 * Shows one fortification of a location's tower: its level, defence bonus, resource sendings,
 * max-level flag and upgrade countdown. Set stores the location and fortification type. Subscribe
 * listens to location changes, and to normalized ticks only while an upgrade is in progress.
 * Refresh fills every property from user and static tower data, while RefreshOnNormalized updates
 * only the countdown text. RefreshProgress compares whether time remains with the current
 * subscription mode and resubscribes when they disagree, so ticking follows upgrades as they start
 * and end.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.ViewModel.Military.Forms.Emitters
{
    public class FortificationsItemContext : RefreshableContext, ISettableContext<FortificationsItemContext.State>
    {
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public class State
        {
            public UserRef<Location> LocationRef;
            public TowerFortificationTypeId FortificationTypeId;
        }

        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty DefBonus = new IntProperty();
        public readonly IntProperty CurrentSendings = new IntProperty();
        public readonly IntProperty MaxSendings = new IntProperty();
        public readonly BoolProperty IsMaxLevel = new BoolProperty();

        public readonly FloatProperty StartValue = new FloatProperty();
        public readonly FloatProperty LeftTime = new FloatProperty();

        public readonly StringProperty UpgradeProgressTime = new StringProperty();

        private UserRef<Location> _locRef;
        private TowerFortificationTypeId _fortificationTypeId;
        /// <summary>
        /// Records whether Subscribe enabled normalized refreshes. RefreshProgress compares it with
        /// the live countdown.
        /// </summary>
        private bool _onNormilize;

        #region ISettableContext implementation

        public void Set(State state)
        {
            // A null state is ignored, so the previous location and type stay in place.
            if (state == null) return;
            _locRef = state.LocationRef;
            _fortificationTypeId = state.FortificationTypeId;
        }

    	#endregion

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Locations.LocationsChanged);

            // Ticking is only needed while an upgrade runs. A finished or missing fortification
            // needs only location-change refreshes.
            _onNormilize = IsInProgress(user);
            if (_onNormilize)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            // With no location, every output is zeroed rather than left stale.
            if (_locRef.IsNull)
            {
                ClearAllValues();
                return;
            }
            Location location = _locRef.Get(user);
            StaticTowerData stticTowerData = StaticData.Current.TowerData;
            TowerFortification fortification = GetFortification(user);
            // A missing fortification counts as level 0. Level 0 skips the static lookup, so
            // levelInfo stays null and DefBonus becomes 0.
            int level = fortification == null ? 0 : fortification.Level;
            TowerFortificationLevelInfo levelInfo = level == 0 ?
                null : stticTowerData.GetFortificationLevelInfo(_fortificationTypeId, level);
            TimeSpan leftTime = GetLeftTime(user);

            TypeId.Set((int)_fortificationTypeId);
            Level.Set(level);
            // Takes the first positive value in the group bonus map. For example, {a: 0, b: 15}
            // gives 15. If no value is positive, FirstOrDefault yields a default pair and the
            // bonus is 0.
            DefBonus.Set(levelInfo == null ? 0 :
                levelInfo.DefenceTroopsBonusByGroupId.FirstOrDefault(pair => pair.Value > 0).Value);

            CurrentSendings.Set(user.Locations.GetFortificationResourcesSendings(location, _fortificationTypeId));
            // The maximum comes from feature settings and is the same for every location and type.
            MaxSendings.Set(AppModel.Settings.Features.Towers.FortificationUpdateSendingsCount);

            IsMaxLevel.Set(fortification != null && fortification.IsMaxLevel());

            // StartValue is the progress at refresh time and LeftTime the seconds remaining, both
            // 0 when no upgrade runs. Together they give the view a starting point for its
            // progress display.
            StartValue.Set(GetProgress(user));

            LeftTime.Set((float)leftTime.TotalSeconds);
            RefreshProgress(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            RefreshProgress(user);
        }

        private void RefreshProgress(UserReadGuard user)
        {
            TimeSpan leftTime = GetLeftTime(user);
            // The text stays empty once no time remains, so a finished upgrade shows no countdown.
            UpgradeProgressTime.Set(leftTime.TotalSeconds <= 0 ?
                    string.Empty :
                    FormatHelper.GetDateTimeString(
                        leftTime, DateFormatModes.Full));

            // XOR is true only on a mismatch. Time left with no ticking means an upgrade started
            // after Subscribe. No time left while ticking means it finished. Either case rebuilds
            // the subscription for the new state.
            if (MathHelper.IsGreaterThanZero(leftTime.TotalSeconds) ^ _onNormilize)
            {
                MarkAsDirtyAndResubscribe();
            }
        }

        /// <summary>
        /// Logs and returns null when there is no location or no tower data. Otherwise it returns
        /// the first fortification of the stored type, or null if the tower has none.
        /// </summary>
        protected TowerFortification GetFortification(UserReadGuard user)
        {
            if (_locRef.IsNull)
            {
                Log.Error("Location is null");
                return null;
            }

            Location myArtifactLocation = _locRef.Get(user);
            LocationTowerData towerData = myArtifactLocation.GameData.TowerData;
            if (towerData == null)
            {
                Log.Error(("TowerData is null"));
                return null;
            }

            return towerData.FortificationData.Fortifications.FirstOrDefault(
                fortification => fortification.TypeId == _fortificationTypeId);
        }

        /// <summary>
        /// Treats a missing location or fortification as not in progress, which keeps normalized
        /// ticking off.
        /// </summary>
        protected bool IsInProgress(UserReadGuard user)
        {
            if (_locRef.IsNull)
            {
                return false;
            }

            TowerFortification fortification = GetFortification(user);
            if (fortification == null)
            {
                return false;
            }

            return user.Locations.IsForticationInProgress(fortification);
        }

        /// <summary>
        /// Returns 0 unless the fortification exists and is upgrading, so a stale progress value is
        /// never shown.
        /// </summary>
        private float GetProgress(UserReadGuard user)
        {
            TowerFortification fortification = GetFortification(user);

            if (fortification == null)
            {
                return 0.0f;
            }

            if (!user.Locations.IsForticationInProgress(fortification))
            {
                return 0.0f;
            }
            return (float)user.Locations.GetFortificationUpgradeProgress(fortification);
        }

        /// <summary>
        /// Returns TimeSpan.Zero under the same conditions. RefreshProgress reads that zero as
        /// finished.
        /// </summary>
        private TimeSpan GetLeftTime(UserReadGuard user)
        {
            TowerFortification fortification = GetFortification(user);

            if (fortification == null)
            {
                return TimeSpan.Zero;
            }

            if (!user.Locations.IsForticationInProgress(fortification))
            {
                return TimeSpan.Zero;
            }

            return user.Locations.GetFortificationUpgradeLeftTime(fortification);
        }

        /// <summary>
        /// Also resets the location. Later refreshes keep clearing until Set supplies a location
        /// again.
        /// </summary>
        protected virtual void ClearAllValues()
        {
            TypeId.Set(0);
            Level.Set(0);
            DefBonus.Set(0);
            CurrentSendings.Set(0);
            MaxSendings.Set(0);
            StartValue.Set(0.0f);

            LeftTime.Set(0);
            UpgradeProgressTime.Set(string.Empty);
            _locRef.Reset();
        }

        /// <summary>
        /// Opens the fortification info form for the same location and type this row shows.
        /// </summary>
        public void OnClick()
        {
            AppViewModel.Forms.Open(FormType.FortificationInfoForm, new FortificationInfoContext.State
            {
                FortificationTypeId = _fortificationTypeId,
                LocationRef = _locRef
            });
        }
    }
}
