/*
 * Drives the radar form, which has five tabs whose positions match the Tab enum, so a tab index
 * and an enum value are converted by a plain cast. Initialize reads feature flags and requires a
 * radar station on the sector. OnEnabled loads mine locations, asking the server only when the
 * user has a map position. OnDisabled saves the current tab into the state so that a later Refresh
 * can reopen it. Refresh picks the tab and recounts regular and dynamic mines from the location
 * notes.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.Radar
{
    public class RadarContext : FormContext<RadarContext.State>
    {
        public class State
        {
            /// <summary>
            /// Stored as an enum but cast to and from Tabs.Index, so it depends on the tab order.
            /// </summary>
            public Tab TabToOpen;

            public State(Tab tabToOpen)
            {
                TabToOpen = tabToOpen;
            }

            /// <summary>
            /// Opens on RaidLocations by default, which is tab index 1.
            /// </summary>
            public State()
            {
                TabToOpen = Tab.RaidLocations;
            }
        }

        /// <summary>
        /// Order must match the TabsContext constructor arguments: BuildingInfo 0, RaidLocations 1,
        /// SideMissions 2 (story map), Locations 3, DynamicMines 4. Reordering either one would
        /// break the casts and the indices checked in OnTabChange.
        /// </summary>
        public enum Tab
        {
            BuildingInfo,
            RaidLocations,
            SideMissions,
            Locations,
            DynamicMines
        }

        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
        public readonly TabsContext Tabs;
        protected readonly RadarRaidLocationsContext RaidLocationsRadarTab;
        private readonly RadarLocationsContext _radarTab = new RadarLocationsContext();
        private readonly RadarDynamicMinesContext _dynamicRadarTab;

        public readonly BoolProperty CanShowDynamicMinesTab = new BoolProperty();
        public readonly BoolProperty CanShowMinesTab = new BoolProperty();
        public readonly IntProperty LocationsCount = new IntProperty();

        public readonly IntProperty DynamicLocationsCount = new IntProperty();

        public readonly BoolProperty SideMissionTabShow = new BoolProperty();
        public readonly BoolProperty ShowBackground = new BoolProperty();

        public RadarContext()
        {
            // The assignments inside the argument list fill the fields in the same call. The
            // virtual factories run before any subclass constructor body does.
            Tabs = new TabsContext(BuildingInfo, RaidLocationsRadarTab = GetRadarRaidLocationsContext(), new StoryMapInfoContext(), _radarTab, _dynamicRadarTab = GetRadarDynamicMinesContextContext());
        }

        protected override void Initialize(UserReadGuard user)
        {
            // Counts are recomputed whenever the tab index changes, including changes made in code
            // and not only by the user.
            Tabs.OnTabIndexChange += SetLocationsCount;

            CanShowDynamicMinesTab.Set(AppModel.Settings.Features.DynamicMines.Enabled);
            CanShowMinesTab.Set(AppModel.Settings.Features.ResourceMinesEnabled);
            SideMissionTabShow.Set(AppModel.Settings.Features.StoryRaidsEnabled);
            
            CheckEmptyState();
            
            var radarBuilding = user.Sector.GetBuildingByType(SceneObjectTypeId.RadarStation);
            // Opening the form without a radar station is treated as an error, not as an empty
            // form.
            if (radarBuilding == null)
            {
                throw new NullReferenceException("Radar building os not present on the sector. Cannot open radar form.");
            }

            TitleText.Set(radarBuilding.Type.Name);
            // The building info tab is given the form's own TitleText property, so both show the
            // same title.
            BuildingInfo.Set(new UserRef<SceneObject>(user, radarBuilding), TitleText);
        }

        protected override void OnEnabled()
        {
            LoadLocations();
            // Subscribed here and removed in OnDisabled, so the handler is attached only while the
            // form is enabled.
            Tabs.OnTabIndexChangeByUser += OnTabChange;
        }

        protected override void OnDisabled()
        {
            // Saves the index before unsubscribing; the cast only holds while the enum order
            // matches the tabs.
            CurrentState.TabToOpen = (Tab) Tabs.Index;
            Tabs.OnTabIndexChangeByUser -= OnTabChange;
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Static data is only required while the app model is active.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new InvalidOperationException("Cannot init Radar without StaticData");
            }

            CheckEmptyState();
            
            Tabs.Index = GetCurrentTab(user);
            SetLocationsCount();
        }

        protected virtual RadarRaidLocationsContext GetRadarRaidLocationsContext()
        {
            return new RadarRaidLocationsContext();
        }
        protected virtual RadarDynamicMinesContext GetRadarDynamicMinesContextContext()
        {
            return new RadarDynamicMinesContext();
        }

        protected virtual void SetLocationsCount()
        {
            // Example: notes holding two regular mines, one dynamic mine and one null entry give
            // LocationsCount 2 and DynamicLocationsCount 1.
            GetLocationsCount(out var locations, out var dynamicLocations);
            LocationsCount.Set(locations);
            DynamicLocationsCount.Set(dynamicLocations);
        }

        private static void GetLocationsCount(out int locations, out int dynamicLocations)
        {
            locations = 0;
            dynamicLocations = 0;
            foreach (var note in AppModel.LocationNotes.GetAvailableMines())
            {
                // Null notes and notes that are not mines are skipped, so they count toward
                // neither total.
                if (note == null || !note.IsMine) continue;
                
                if (note.IsDynamicMine)
                {
                    dynamicLocations++;
                }
                else
                {
                    locations++;
                }
            }
        }

        protected virtual int GetCurrentTab(UserReadGuard user)
        {
            // When a quest targets the radar station, the form jumps to tab 0 (building info)
            // instead of the saved tab.
            return QuestsUtils.CheckTargetBuilding(SceneObjectTypeId.RadarStation)
                ? 0
                : (int)CurrentState.TabToOpen;
        }

        private void LoadLocations()
        {
            bool isCentralGateExists;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                isCentralGateExists = user.MapPos != null;
            }

            // Without a map position the tabs are filled from the notes already held, with no
            // server request and no loading state.
            if (!isCentralGateExists)
            {
                SetMineTabs();
                return;
            }
            
            // Both mine tabs show loading while the request runs; when it finishes they are
            // filled, loading is cleared and the counts are refreshed.
            new GetLocationsCmd()
                .IfStarting(cmd =>
                {
                    SetLoadingState(true);
                })
                .IfFinished(cmd =>
                {
                    SetMineTabs();
                    SetLoadingState(false);
                    SetLocationsCount();
                })
                .Execute();
        }

        private void SetLoadingState(bool isLoading)
        {
            _radarTab.IsLoading.Set(isLoading);
            _dynamicRadarTab.IsLoading.Set(isLoading);
        }
        
        private void SetMineTabs()
        {
            _radarTab.Set();
            _dynamicRadarTab.Set();
        }
        
        private void OnTabChange()
        {
            // Only user-driven switches reset a camera: index 1 for raid locations and index 4 for
            // dynamic mines.
            if (Tabs.Index == 1)
                RaidLocationsRadarTab.ResetCamera();
            else if (Tabs.Index == 4)
                _dynamicRadarTab.ResetCamera();
        }
    }
}
