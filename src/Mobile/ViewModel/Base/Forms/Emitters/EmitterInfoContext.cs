/*
 * Drives an emitter details form with four tabs: info, units (garrison), conversion and history.
 * The garrison tab's implementation is picked once in the constructor from the defender-limit
 * feature flag. After that, Initialize and Refresh hand the location reference from the form state
 * to the tabs and select the tab stored in State.TabToOpen. Tab switches are written back into
 * that state so the same tab opens next time. While the form is enabled, the info tab's change
 * event rebuilds the title from the location's name and tower level.
 */
using System;
using System.Reflection;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Forms.Emitters.EmitterConversion;
using Assets.Mobile.ViewModel.Base.Forms.Emitters.EmitterUnits;
using Assets.Mobile.ViewModel.Base.Forms.Emitters.EmmiterUnits;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Localization;


namespace Assets.Mobile.ViewModel.Base.Forms.Emitters
{
    public class EmitterInfoContext : FormContext<EmitterInfoContext.State>
    {
        public enum Tab
        {
            Info = 0,
            Units,
            Conversion,
            History
        }

        public class State
        {
            /// <summary>
            /// Holds the last selected tab. SaveCurrentTabIndex writes it and Refresh reads it, so
            /// refreshing keeps the user on the same tab.
            /// </summary>
            public Tab TabToOpen;
            public UserRef<Location> LocationRef;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly TabsContext Tabs;
        public readonly EmitterInfoTabContext EmitterInfo = new EmitterInfoTabContext();
        public readonly EmitterUnitsTabContext EmitterGarrison;
        public readonly EmitterConversionTabContext EmitterConversion  = new EmitterConversionTabContext();
        public readonly EmitterHistoryTabContext EmitterHistory = new EmitterHistoryTabContext();
        /// <summary>
        /// Re-read from settings on every Refresh. The garrison tab type, by contrast, is fixed at
        /// construction and does not follow later changes to the flag.
        /// </summary>
        public readonly BoolProperty DefenderLimitEnabled = new BoolProperty();

        public EmitterInfoContext()
        {
            // Must run before the TabsContext is built. The tabs are passed in the same order as
            // the Tab enum (Info 0, Units 1, Conversion 2, History 3), because Tabs.Index is cast
            // straight to Tab elsewhere.
            EmitterGarrison = GetUnitsTab();
            Tabs = new TabsContext(EmitterInfo, EmitterGarrison, EmitterConversion, EmitterHistory);
            Tabs.OnTabIndexChange += SaveCurrentTabIndex;
        }

        protected override void Initialize(UserReadGuard user)
        {
            EmitterInfo.Set(CurrentState.LocationRef);
            EmitterGarrison.Set(CurrentState.LocationRef);
            EmitterConversion.Set(CurrentState.LocationRef);
            // The history tab always starts on its resources-transferring sub-tab, both here and
            // in SetTab.
            EmitterHistory.Set(CurrentState.LocationRef, EmitterHistoryTabContext.Tab.ResourcesTransfering);
        }

        protected override void OnEnabled()
        {
            EmitterInfo.OnEmmiterInfoChanged += OnUpdateEmmiterInfo;
        }

        protected override void OnDisabled()
        {
            EmitterInfo.OnEmmiterInfoChanged -= OnUpdateEmmiterInfo;
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Throws only while the app model is active. When it is inactive, a missing StaticData
            // is let through.
            if (AppModel.IsActive && (StaticData.Current == null))
            {
                throw new InvalidOperationException("Cannot init UntiShop without StaticData");
            }
            // With no location there is nothing to show, so the tab selection and title stay as
            // they were.
            if (CurrentState.LocationRef.IsNull)
            {
                return;
            }

            CheckEmptyState();
            Tabs.Index = (int)CurrentState.TabToOpen;
            // Calling SetTab with the restored index makes sure the tab about to be shown has the
            // current location, e.g. TabToOpen = Conversion (2) sets Tabs.Index to 2 and hands the
            // location to EmitterConversion.
            SetTab((Tab)Tabs.Index);
            UpdateEmmiterInfo(user);
            DefenderLimitEnabled.Set(AppModel.Settings.Features.Towers.DefenderLimitEnabled);
        }

        void OnUpdateEmmiterInfo()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                UpdateEmmiterInfo(user);
            }
        }

        /// <summary>
        /// Static because the constructor calls it before the tab fields exist. The choice depends
        /// on the settings value at that moment.
        /// </summary>
        static EmitterUnitsTabContext GetUnitsTab()
        {
            EmitterUnitsTabContext tab;
            if (AppModel.Settings.Features.Towers.DefenderLimitEnabled)
            {
                tab = new EmitterGarrisonWithLimitsContext();
            }
            else
            {
                tab = new EmitterGarrisonNoLimitsContext();
            }
            return tab;
        }

        /// <summary>
        /// Each tab's Set returns early for an unchanged reference, so calling this again for the
        /// same location does not mark the tab dirty again.
        /// </summary>
        void SetTab(Tab tab)
        {
            switch (tab)
            {
                case Tab.Info:
                    EmitterInfo.Set(CurrentState.LocationRef);
                    break;
                case Tab.Units:
                    EmitterGarrison.Set(CurrentState.LocationRef);
                    break;
                case Tab.Conversion:
                    EmitterConversion.Set(CurrentState.LocationRef);
                    break;
                case Tab.History:
                    EmitterHistory.Set(CurrentState.LocationRef, EmitterHistoryTabContext.Tab.ResourcesTransfering);
                    break;
                default:
                    // Reached only for integer values cast to Tab that fall outside the four
                    // defined members.
                    Log.Debug("EmitterInfo: Tab doesn't exist");
                    break;
            }
        }
        
        void SaveCurrentTabIndex()
        {
            // Guards against the index-change handler running before Tabs has been assigned.
            if (Tabs == null)
            {
                return;
            }
            CurrentState.TabToOpen = (Tab)Tabs.Index;
            SetTab(CurrentState.TabToOpen);
        }

        void UpdateEmmiterInfo(UserReadGuard user)
        {
            var locationData = CurrentState.LocationRef.Get(user).GameData;
            // Builds the title as "<location name> <localized level text>", passing the tower
            // level into the localization key.
            TitleText.Set(string.Format("{0} {1}", locationData.Name, Localizer.Instance.Localize("forms-emitterInfo-header-level", locationData.TowerData.Level)));
        }
    }
}
